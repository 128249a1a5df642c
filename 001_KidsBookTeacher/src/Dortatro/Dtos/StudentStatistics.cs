/*
 * A DTO of per-pupil counts, filled by Json.NET from short JSON keys.
 */
using Newtonsoft.Json;

namespace Dortatro.Dtos
{
    /// <summary>
    /// How much a pupil ate, counted over their reports: for each dish, the reports rated
    /// 1 (nothing) to 5 (second helping), plus the absences.
    /// </summary>
    public class StudentStatistics
    {
        /// <summary>
        /// The JsonProperty strings are the keys on the wire, so renaming a C# property is safe,
        /// but editing an attribute string breaks reading.
        /// </summary>
        [JsonProperty("R")] public int Reports { get; set; }
        [JsonProperty("A")] public int Absent { get; set; }
        /// <summary>
        /// FirstDish1 to FirstDish5 count the reports rated 1 to 5 for the first dish; the S and D
        /// groups do the same for the second dish and dessert.
        /// </summary>
        [JsonProperty("F1")] public int FirstDish1 { get; set; }
        [JsonProperty("F2")] public int FirstDish2 { get; set; }
        [JsonProperty("F3")] public int FirstDish3 { get; set; }
        [JsonProperty("F4")] public int FirstDish4 { get; set; }
        [JsonProperty("F5")] public int FirstDish5 { get; set; }
        [JsonProperty("S1")] public int SecondDish1 { get; set; }
        [JsonProperty("S2")] public int SecondDish2 { get; set; }
        [JsonProperty("S3")] public int SecondDish3 { get; set; }
        [JsonProperty("S4")] public int SecondDish4 { get; set; }
        [JsonProperty("S5")] public int SecondDish5 { get; set; }
        [JsonProperty("D1")] public int Dessert1 { get; set; }
        [JsonProperty("D2")] public int Dessert2 { get; set; }
        [JsonProperty("D3")] public int Dessert3 { get; set; }
        [JsonProperty("D4")] public int Dessert4 { get; set; }
        [JsonProperty("D5")] public int Dessert5 { get; set; }
    }
}
