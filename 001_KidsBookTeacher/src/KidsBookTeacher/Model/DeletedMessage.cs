/*
 * Records, per school, the ID of a deleted message as a row in the SQLite table DeletedMessage,
 * serialized to JSON with single-letter keys. Deleted is kept in the table but left out of the
 * JSON.
 */
using Newtonsoft.Json;
using SQLite;

using KidsBookTeacher.Utils;
using KidsBookTeacher.ViewModels;

namespace KidsBookTeacher.Model {
    [Table("DeletedMessage")]
    [ModelVersion(TableID = "X", Key = "SchoolID", ModelVersion = "1")]
    public class DeletedMessage {
        [PrimaryKey, Column("_id"), JsonProperty("I")] public int ID { get; set; }
        [JsonProperty("S")] public int SchoolID { get; set; }

        [JsonProperty("M")] public int DeletedMessageID { get; set; }

        [JsonIgnore] public bool Deleted { get; set; }

        [JsonProperty("R")] public string RowVersion { get; set; }
    }
}
