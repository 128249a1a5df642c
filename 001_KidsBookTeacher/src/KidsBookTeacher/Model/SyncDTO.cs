/*
 * Defines the JSON payloads of synchronization. SyncReportDTO carries food menus and reports, and
 * SyncTeacherDTO bundles the teacher, schools, students, groups, events, menus, deleted messages,
 * documents and reports with update and admin information. SyncStatusDTO carries a
 * string-to-string status map with device details. Each isEmpty treats a null list and an empty
 * list alike.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace KidsBookTeacher.Model
{
    /// <summary>
    /// Class to get Synchronization Information from Server     
    /// </summary>
    public class SyncReportDTO
    {
        public SyncReportDTO()
        {
        }

        [JsonProperty("F")]
        public List<FoodMenu> FoodMenus { get; set; }
        [JsonProperty("R")]
        public List<Report> Reports { get; set; }

        /// <summary>
        /// Empty only when both lists are null or hold no items; a single report alone makes it
        /// non-empty.
        /// </summary>
        public bool isEmpty()
        {
            return ((FoodMenus == null || FoodMenus.Count == 0) && (Reports == null || Reports.Count == 0));
        }
    }

    public class SyncTeacherDTO
    {
        public SyncTeacherDTO()
        {
        }

        [JsonProperty("T")]
        public Teacher Teacher { get; set; }
        [JsonProperty("L")]
        public List<School> School { get; set; }
        [JsonProperty("S")]
        public List<Student> Students { get; set; }
        [JsonProperty("G")]
        public List<Group> Groups { get; set; }
        [JsonProperty("C")]
        public List<CalendarEvent> CalendarEvents { get; set; }
        [JsonProperty("F")]
        public List<FoodMenu> FoodMenus { get; set; }        
        [JsonProperty("DM")]
        public List<DeletedMessage> DeletedMessages { get; set; }
        [JsonProperty("DC")]
        public List<Document> Documents { get; set; }
        [JsonProperty("R")]
        public List<Report> Reports { get; set; }
        [JsonProperty("MS")]
        public bool NewMessages { get; set; }
        [JsonProperty("TG")]
        public string TeacherGroups { get; set; }
        [JsonProperty("V")]
        public string AppVersion { get; set; }
        [JsonProperty("U")]
        public VersionUpdateEnum VersionUpdate { get; set; }
        [JsonProperty("AM")]
        public string AdminMessage { get; set; }
        /// <summary>
        /// Only the eight lists count: a payload whose lists are all null or empty is empty even if
        /// Teacher is set, NewMessages is true, or AdminMessage, AppVersion or VersionUpdate
        /// carries a value.
        /// </summary>
        public bool isEmpty()
        {
            return ((Students == null || Students.Count == 0) && (School == null || School.Count == 0) && (Groups == null || Groups.Count == 0) && (CalendarEvents == null || CalendarEvents.Count == 0) && (FoodMenus == null || FoodMenus.Count == 0) && (DeletedMessages == null || DeletedMessages.Count == 0) && (Documents == null || Documents.Count == 0) && (Reports == null || Reports.Count == 0));
        }
    }

    public class SyncStatusDTO
    {        
        public SyncStatusDTO()
        {
        }

        /// <summary>
        /// Keys and values are passed through as plain strings; this class gives them no meaning.
        /// </summary>
        [JsonProperty("D")]
        public Dictionary<string, string> Status { get; set; }
        [JsonProperty("O")]
        public int OS { get; set; }
        [JsonProperty("V")]
        public string AppVersion { get; set; }
        [JsonProperty("I")]
        public string DeviceInfo { get; set; }        
        [JsonProperty("N")]
        public string NotificationKey { get; set; }

    }
}
