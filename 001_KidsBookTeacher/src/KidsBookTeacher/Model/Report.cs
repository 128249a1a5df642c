/*
 * Report holds one student's daily record for table Report2: times, food, sleep and toilet
 * entries, notes and activity, plus a local Sent flag. ID and SchoolID exist only locally and
 * never appear in the JSON, which identifies the record by StudentID and Date. Report_Base mirrors
 * the same JSON keys without the default-value omissions, so it always writes its numeric and enum
 * fields, while Report drops those left at zero.
 */
using System;
using Newtonsoft.Json;
using Dortatro.Utils;
using KidsBookTeacher.Utils;
using SQLite;

namespace KidsBookTeacher.Model
{
    [Table("Report2")]
    [ModelVersion(TableID = "P", Key = "SchoolID", ModelVersion = "1")]
    public class Report
    {
        /// <summary>
        /// Repeats the name in the Table attribute; code that names the table through this constant
        /// relies on the two staying equal.
        /// </summary>
        public const string TABLENAME = "Report2";

        [PrimaryKey, AutoIncrement, Column("_id"), JsonIgnore]
        public int ID { get; set; }
        [JsonIgnore]
        public int SchoolID { get; set; }
        [JsonProperty("S"), Indexed]
        public int StudentID { get; set; }
        [JsonProperty("D"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime Date { get; set; }
        /// <summary>
        /// Zero counts as unset for JSON: a report with Time 0, EnterTime 0 or ExitTime 0 is sent
        /// without the TM, ET or XT key.
        /// </summary>
        [JsonProperty("TM", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Time { get; set; }
        [JsonProperty("V")]
        public string Values { get; set; }
        [JsonProperty("ET", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int EnterTime { get; set; }
        [JsonProperty("XT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ExitTime { get; set; }
        /// <summary>
        /// The three time lists are kept as strings whose format is not parsed here, and each is
        /// left out when null.
        /// </summary>
        [JsonProperty("FT", NullValueHandling = NullValueHandling.Ignore)]
        public string FoodTimes { get; set; }
        [JsonProperty("ST", NullValueHandling = NullValueHandling.Ignore)]
        public string SleepTimes { get; set; }
        [JsonProperty("PT", NullValueHandling = NullValueHandling.Ignore)]
        public string PooTimes { get; set; }
        /// <summary>
        /// FoodType and the three dish menu numbers follow the same rule, so the enum's zero value
        /// and menu 0 are never written.
        /// </summary>
        [JsonProperty("F", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public FoodTypeEnum FoodType { get; set; }        
        [JsonProperty("MN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int FirstDishMenu { get; set; }
        [JsonProperty("SM", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int SecondDishMenu { get; set; }
        [JsonProperty("DM", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int DessertMenu { get; set; }
        [JsonProperty("B", NullValueHandling = NullValueHandling.Ignore)]        
        public string Breakfast { get; set; }
        [JsonProperty("N", NullValueHandling = NullValueHandling.Ignore)]        
        public string FoodNote { get; set; }
        [JsonProperty("M", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
        [JsonProperty("A", NullValueHandling = NullValueHandling.Ignore)]
        public string Activity { get; set; }
        [JsonProperty("R")]
        public string RowVersion { get; set; }
        /// <summary>
        /// Local-only marker that is kept in the table but never serialized.
        /// </summary>
        [JsonIgnore]
        public bool Sent { get; set; }        
    }    

    /// <summary>
    /// Same columns and JSON keys as Report, but with no Table attribute, no index, no Sent flag
    /// and no DefaultValueHandling, so Time, EnterTime, ExitTime, FoodType and the menu numbers are
    /// written even when zero.
    /// </summary>
    internal class Report_Base
    {
        [PrimaryKey, AutoIncrement, Column("_id"), JsonIgnore]
        public int ID { get; set; }
        [JsonIgnore]
        public int SchoolID { get; set; }
        [JsonProperty("S")]
        public int StudentID { get; set; }
        [JsonProperty("D"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime Date { get; set; }
        [JsonProperty("TM")]
        public int Time { get; set; }
        [JsonProperty("V")]
        public string Values { get; set; }
        [JsonProperty("ET")]
        public int EnterTime { get; set; }
        [JsonProperty("XT")]
        public int ExitTime { get; set; }
        [JsonProperty("FT", NullValueHandling = NullValueHandling.Ignore)]
        public string FoodTimes { get; set; }
        [JsonProperty("ST", NullValueHandling = NullValueHandling.Ignore)]
        public string SleepTimes { get; set; }
        [JsonProperty("PT", NullValueHandling = NullValueHandling.Ignore)]
        public string PooTimes { get; set; }
        [JsonProperty("F")]
        public FoodTypeEnum FoodType { get; set; }
        [JsonProperty("MN")]
        public int FirstDishMenu { get; set; }
        [JsonProperty("SM")]
        public int SecondDishMenu { get; set; }
        [JsonProperty("DM")]
        public int DessertMenu { get; set; }
        [JsonProperty("B", NullValueHandling = NullValueHandling.Ignore)]
        public string Breakfast { get; set; }
        [JsonProperty("N", NullValueHandling = NullValueHandling.Ignore)]
        public string FoodNote { get; set; }
        [JsonProperty("M", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
        [JsonProperty("A", NullValueHandling = NullValueHandling.Ignore)]
        public string Activity { get; set; }
        [JsonProperty("R")]
        public string RowVersion { get; set; }
    }
}
