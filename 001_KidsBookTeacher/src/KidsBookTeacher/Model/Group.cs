/*
 * A class group of a school, persisted in table Groups and exchanged as JSON; Activity is omitted
 * from the JSON when it is null.
 */
using Newtonsoft.Json;
using SQLite;
using KidsBookTeacher.Utils;

namespace KidsBookTeacher.Model
{    
    [Table("Groups")]
    [ModelVersion(TableID = "G", Key = "SchoolID", ModelVersion = "1")]
    public class Group
    {
        [JsonProperty("I"), PrimaryKey, Column("_id")]
        public int ID { get; set; }

        [JsonProperty("S")]
        public int SchoolID { get; set; }

        [JsonProperty("N")]
        public string Name { get; set; }

        [JsonProperty("A", NullValueHandling = NullValueHandling.Ignore)]
        public string Activity { get; set; }

        [JsonProperty("F")]
        public bool Frozen { get; set; }

        [JsonProperty("R")]
        public string RowVersion { get; set; }

        /// <summary>
        /// These two flags carry only [JsonIgnore], not [Ignore], so sqlite-net still stores them
        /// as columns while sync JSON never includes them.
        /// </summary>
        [JsonIgnore]
        public bool HasNewMessages { get; set; }
        [JsonIgnore]
        public bool HasNewPrivateMessages { get; set; }
    }    
}
