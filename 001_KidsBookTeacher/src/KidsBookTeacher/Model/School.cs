/*
 * Holds a school's configuration as one row of table School, keyed by the server's ID without the
 * "_id" column rename used by the other models. Menu types, attitude and activity values, custom
 * alerts and student properties are kept as raw strings. Features, settings and edition are enums,
 * and two booleans turn off private messages and turn on teacher time registration.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using KidsBookTeacher.Utils;
using Dortatro.Utils;

namespace KidsBookTeacher.Model
{    
    [Table("School")]
    [ModelVersion(TableID = "L", Key = "ID", ModelVersion = "6")]
    public class School
    {
        [JsonProperty("I"), PrimaryKey]
        public int ID { get; set; }        
        [JsonProperty("N")]
        public string Name { get; set; }
        [JsonProperty("P")]
        public string Phone { get; set; }        
        [JsonProperty("M")]
        public string FoodMenuTypes { get; set; }
        [JsonProperty("T")]
        public string AttitudeValues { get; set; }
        [JsonProperty("Y")]
        public string ActivityValues { get; set; }
        [JsonProperty("A")]
        public string CustomAlerts { get; set; }
        [JsonProperty("PR")]
        public string StudentProperties { get;set;}
        [JsonProperty("PM")]
        public bool PrivateMessagesDisabled { get; set; }
        [JsonProperty("FT")]
        public SchoolFeaturesEnum Features { get; set; }
        [JsonProperty("S")]
        public SettingsEnum Settings { get; set; }
        [JsonProperty("ED")]
        public EditionsEnum Edition { get; set; }
        [JsonProperty("TT")]
        public bool RegisterTeacherTimes { get; set; }
        [JsonProperty("R")]
        public string RowVersion { get; set; }
        
    }       
}
