/*
 * Defines a school calendar entry stored in the SQLite table Calendar2 and serialized to JSON
 * under single-letter keys. It also acts as a view model for editing. The event type is shown
 * through a fixed label per type, offered as label/number pairs by PossibleEventTypes, and written
 * back through SetEventType.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;

using Dortatro.Utils;
using KidsBookTeacher.Utils;
using KidsBookTeacher.ViewModels;

namespace KidsBookTeacher.Model {
    [Table("Calendar2")]
    [ModelVersion(TableID = "C", Key = "SchoolID", ModelVersion = "2")]
    public class CalendarEvent : BaseViewModel {
        [PrimaryKey, Column("_id"), JsonProperty("I")] public int ID { get; set; }
        [JsonProperty("S")] public int SchoolID { get; set; }
        [JsonProperty("G")] public int? GroupID { get; set; }
        [JsonProperty("D"), JsonConverter(typeof(CustomDateConverter))] public DateTime Date { get; set; }
        [JsonProperty("E")] public CalendarEventType EventType { get; set; }
        [JsonProperty("T")] public string Title { get; set; }
        [JsonProperty("L")] public string Location { get; set; }
        [JsonProperty("A")] public EventActionEnum Action { get; set; }
        [JsonProperty("P")] public string ActionParam { get; set; }
        [JsonProperty("Z")] public bool Deleted { get; set; }
        [JsonProperty("R")] public string RowVersion { get; set; }

        /// <summary>
        /// Derived only from EventType, so it is neither stored nor serialized. Any enum value
        /// outside the four listed cases yields an empty string.
        /// </summary>
        [Ignore, JsonIgnore]
        public string EventTypeName {
            get {
                switch (EventType) {
                    case CalendarEventType.Normal:  return "GENERICO";
                    case CalendarEventType.Closed:  return "FESTIVO";
                    case CalendarEventType.Meeting: return "REUNION";
                    case CalendarEventType.Excursion: return "EXCURSION";
                    default: return "";
                }
            }
        }

        /// <summary>
        /// Builds label/number pairs for choosing a type. FESTIVO is offered only when the event
        /// has no group. For example, GroupID 5 gives GENERICO, REUNION and EXCURSION, while a null
        /// GroupID also gives FESTIVO in second place.
        /// </summary>
        public Tuple<string, int>[] PossibleEventTypes() {
            var result = new System.Collections.Generic.List<Tuple<string, int>>();
            result.Add(new Tuple<string, int>("GENERICO", (int)CalendarEventType.Normal));
            if (GroupID == null) result.Add(new Tuple<string, int>("FESTIVO", (int)CalendarEventType.Closed));
            result.Add(new Tuple<string, int>("REUNION", (int)CalendarEventType.Meeting));
            result.Add(new Tuple<string, int>("EXCURSION", (int)CalendarEventType.Excursion));
            return result.ToArray();
        }

        /// <summary>
        /// Takes the number from a PossibleEventTypes pair, and the cast accepts any int. Both
        /// notifications are raised because EventTypeName has no setter and changes only through
        /// EventType.
        /// </summary>
        public void SetEventType(int eventType) {
            this.EventType = (CalendarEventType) eventType;
            OnPropertyChanged("EventType");
            OnPropertyChanged("EventTypeName");
        }
    }
}
