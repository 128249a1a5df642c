using Newtonsoft.Json;
using SQLite;

namespace KidsBookTeacher.Model
{
    /// <summary>
    /// A teacher account signed in on this device. Password (the SHA-256 hash), Selected and
    /// TeacherGroups are local: the group list arrives with the sync, not with the teacher.
    /// </summary>
    [Table("Teacher")]
    public class Teacher
    {
        [PrimaryKey, Column("_id"), JsonProperty("I")]
        public int ID { get; set; }
        [JsonProperty("S")]
        public int SchoolID { get; set; }
        [JsonProperty("U")]
        public string Username { get; set; }
        [JsonIgnore]
        public string Password { get; set; }
        [JsonIgnore]
        public bool Selected { get; set; }
        [JsonProperty("N")]
        public string Name { get; set; }
        [JsonProperty("FN")]
        public string FullName { get; set; }
        [JsonProperty("G")]
        public int? GroupID { get; set; }
        [JsonProperty("D")]
        public bool IsDirector { get; set; }
        [JsonProperty("P")]
        public TeacherPermissionsEnum Permissions { get; set; }
        [JsonProperty("NT")]
        public bool Notifications { get; set; }
        [JsonProperty("RT")]
        public RegisterHoursTypeEnum RegisterTimesType { get; set; }
        [JsonProperty("A")]
        public TeacherAccountType AccountType { get; set; }
        [JsonIgnore]
        public string TeacherGroups { get; set; }
    }
}
