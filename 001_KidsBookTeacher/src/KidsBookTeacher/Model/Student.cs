using System.IO;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using Dortatro.Utils;
using KidsBookTeacher.Utils;

namespace KidsBookTeacher.Model
{
    /// <summary>
    /// A pupil. Status, IsAbsent and LastReportTime are worked out locally from today's report
    /// (ReportViewModel.UpdateStudentsStatus); the new-message marks come from the messages.
    /// </summary>
    [Table("Students")]
    [ModelVersion(TableID = "S", Key = "SchoolID", ModelVersion = "1")]
    public class Student
    {
        [PrimaryKey, Column("_id"), JsonProperty("I")]
        public int ID { get; set; }
        [JsonProperty("S")]
        public int SchoolID { get; set; }
        [JsonProperty("G")]
        public int GroupID { get; set; }
        [JsonProperty("N")]
        public string Name { get; set; }
        [JsonProperty("F")]
        public bool Frozen { get; set; }
        /// <summary>Tags of the pupil: tag i of the school's StudentProperties is bit 1 &lt;&lt; (i - 1).</summary>
        [JsonProperty("P")]
        public int Properties { get; set; }
        [JsonProperty("T")]
        public FoodTypeEnum FoodType { get; set; }
        [JsonProperty("M")]
        public int DefaultMenu { get; set; }
        /// <summary>MD5 of the pupil's current photo on the server.</summary>
        [JsonProperty("PV")]
        public string PhotoVersion { get; set; }
        [JsonProperty("TN")]
        public string TeacherNotes { get; set; }
        [JsonProperty("C")]
        public string Comments { get; set; }
        [JsonProperty("P1")]
        public string ParentPhone { get; set; }
        [JsonProperty("P2")]
        public string ParentPhone2 { get; set; }
        [JsonProperty("R")]
        public string RowVersion { get; set; }

        [JsonIgnore]
        public ReportStatus Status { get; set; }
        [JsonIgnore]
        public bool IsAbsent { get; set; }
        [JsonIgnore]
        public int LastReportTime { get; set; }
        [JsonIgnore]
        public bool HasNewMessages { get; set; }
        [JsonIgnore]
        public bool HasNewPrivateMessages { get; set; }

        [Ignore, JsonIgnore]
        public bool Checked { get; set; }

        /// <summary>Section of the pupil list: the initial of the name.</summary>
        [Ignore, JsonIgnore]
        public string NameSort => string.IsNullOrEmpty(Name) ? "" : Name.Substring(0, 1).ToUpperInvariant();

        [Ignore, JsonIgnore]
        public Color BadgeColor => HasNewPrivateMessages ? Color.Red : Color.Green;

        [Ignore, JsonIgnore]
        public string ImageFileName => Path.Combine(App.ProfilePhotoFolder, ID.ToString() + ".jpg");

        NotifyString _notifyimagefilename;
        /// <summary>The photo's path, for views that must redraw when the photo file changes.</summary>
        [Ignore, JsonIgnore]
        public NotifyString NotifyImageFileName => _notifyimagefilename ?? (_notifyimagefilename = new NotifyString(ImageFileName));

        [Ignore, JsonIgnore]
        public ImageSource ProfileImage => File.Exists(ImageFileName) ? ImageFileName : "ic_person";
    }
}
