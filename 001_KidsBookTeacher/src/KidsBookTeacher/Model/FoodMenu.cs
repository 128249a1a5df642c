/*
 * Holds one menu day for a school, stored in table FoodMenu2 and serialized with short JSON keys,
 * with breakfast, first and second dish, dessert and snack kept as free text. MenuType is a plain
 * int here, so every row carries a menu type, unlike Document where it is nullable.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using KidsBookTeacher.Utils;
using Dortatro.Utils;

namespace KidsBookTeacher.Model
{
    [Table("FoodMenu2")]
    [ModelVersion(TableID = "F", Key = "SchoolID", ModelVersion = "2")]
    public class FoodMenu
    {
        [PrimaryKey, Column("_id"), JsonProperty("I")]
        public int ID { get; set; }
        [JsonProperty("S")]
        public int SchoolID { get; set; }
        [JsonProperty("M")]
        public int MenuType { get; set; }
        [JsonProperty("D"), JsonConverter(typeof(CustomDateConverter))]
        public DateTime Date { get; set; }
        [JsonProperty("B")]
        public string Breakfast { get; set; }
        [JsonProperty("F")]
        public string FirstDish { get; set; }
        [JsonProperty("H")]
        public string SecondDish { get; set; }
        [JsonProperty("T")]
        public string Desert { get; set; }
        [JsonProperty("N")]
        public string Snack { get; set; }
        [JsonProperty("Z")]
        public bool Deleted { get; set; }
        [JsonProperty("R")]
        public string RowVersion { get; set; }
    }
}
