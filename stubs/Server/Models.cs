// Stand-in of the school's server: its rows, with the single-letter JSON keys of the app's models
// (001_KidsBookTeacher/src/KidsBookTeacher/Model, Dortatro/Dtos). Enums travel as numbers.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Server
{
    public class School
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("N")] public string Name { get; set; }
        [JsonPropertyName("P")] public string Phone { get; set; }
        /// <summary>The settings lists are JSON string arrays inside strings, e.g. "[\"Basal\"]".</summary>
        [JsonPropertyName("M")] public string FoodMenuTypes { get; set; }
        [JsonPropertyName("T")] public string AttitudeValues { get; set; }
        [JsonPropertyName("Y")] public string ActivityValues { get; set; }
        [JsonPropertyName("A")] public string CustomAlerts { get; set; }
        [JsonPropertyName("PR")] public string StudentProperties { get; set; }
        [JsonPropertyName("PM")] public bool PrivateMessagesDisabled { get; set; }
        [JsonPropertyName("FT")] public int Features { get; set; }
        [JsonPropertyName("S")] public int Settings { get; set; }
        [JsonPropertyName("ED")] public int Edition { get; set; }
        [JsonPropertyName("TT")] public bool RegisterTeacherTimes { get; set; }
        [JsonPropertyName("R")] public string RowVersion { get; set; }
    }

    public class Group
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("S")] public int SchoolID { get; set; }
        [JsonPropertyName("N")] public string Name { get; set; }
        [JsonPropertyName("A")] public string Activity { get; set; }
        [JsonPropertyName("F")] public bool Frozen { get; set; }
        [JsonPropertyName("R")] public string RowVersion { get; set; }
    }

    public class Student
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("S")] public int SchoolID { get; set; }
        [JsonPropertyName("G")] public int GroupID { get; set; }
        [JsonPropertyName("N")] public string Name { get; set; }
        [JsonPropertyName("F")] public bool Frozen { get; set; }
        [JsonPropertyName("P")] public int Properties { get; set; }
        [JsonPropertyName("T")] public int FoodType { get; set; }
        [JsonPropertyName("M")] public int DefaultMenu { get; set; }
        [JsonPropertyName("PV")] public string PhotoVersion { get; set; }
        [JsonPropertyName("TN")] public string TeacherNotes { get; set; }
        [JsonPropertyName("C")] public string Comments { get; set; }
        [JsonPropertyName("P1")] public string ParentPhone { get; set; }
        [JsonPropertyName("P2")] public string ParentPhone2 { get; set; }
        [JsonPropertyName("R")] public string RowVersion { get; set; }
    }

    public class Teacher
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("S")] public int SchoolID { get; set; }
        [JsonPropertyName("U")] public string Username { get; set; }
        [JsonPropertyName("N")] public string Name { get; set; }
        [JsonPropertyName("FN")] public string FullName { get; set; }
        [JsonPropertyName("G")] public int? GroupID { get; set; }
        [JsonPropertyName("D")] public bool IsDirector { get; set; }
        /// <summary>Flags: 1 AccessAllGroups, 2 EditEvents, 4 EditStudent, 8 DeleteMessages, 16 RegisterFromOwnDevice.</summary>
        [JsonPropertyName("P")] public int Permissions { get; set; }
        [JsonPropertyName("NT")] public bool Notifications { get; set; }
        [JsonPropertyName("RT")] public int RegisterTimesType { get; set; }
        /// <summary>0 teacher, 1 registering device.</summary>
        [JsonPropertyName("A")] public int AccountType { get; set; }
    }

    public class CalendarEvent
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("S")] public int SchoolID { get; set; }
        [JsonPropertyName("G")] public int? GroupID { get; set; }
        [JsonPropertyName("D"), JsonConverter(typeof(DateConverter))] public DateTime Date { get; set; }
        [JsonPropertyName("E")] public int EventType { get; set; }
        [JsonPropertyName("T")] public string Title { get; set; }
        [JsonPropertyName("L")] public string Location { get; set; }
        [JsonPropertyName("A")] public int Action { get; set; }
        [JsonPropertyName("P")] public string ActionParam { get; set; }
        [JsonPropertyName("Z")] public bool Deleted { get; set; }
        [JsonPropertyName("R")] public string RowVersion { get; set; }
    }

    public class FoodMenu
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("S")] public int SchoolID { get; set; }
        [JsonPropertyName("M")] public int MenuType { get; set; }
        [JsonPropertyName("D"), JsonConverter(typeof(DateConverter))] public DateTime Date { get; set; }
        [JsonPropertyName("B")] public string Breakfast { get; set; }
        [JsonPropertyName("F")] public string FirstDish { get; set; }
        [JsonPropertyName("H")] public string SecondDish { get; set; }
        [JsonPropertyName("T")] public string Desert { get; set; }
        [JsonPropertyName("N")] public string Snack { get; set; }
        [JsonPropertyName("Z")] public bool Deleted { get; set; }
        [JsonPropertyName("R")] public string RowVersion { get; set; }
    }

    public class DeletedMessage
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("S")] public int SchoolID { get; set; }
        [JsonPropertyName("M")] public int DeletedMessageID { get; set; }
        [JsonPropertyName("R")] public string RowVersion { get; set; }
    }

    public class Document
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("S")] public int SchoolID { get; set; }
        [JsonPropertyName("G")] public int? GroupID { get; set; }
        [JsonPropertyName("M")] public int? MenuType { get; set; }
        [JsonPropertyName("D"), JsonConverter(typeof(DateConverter))] public DateTime Date { get; set; }
        [JsonPropertyName("T")] public int DocType { get; set; }
        [JsonPropertyName("N")] public string Name { get; set; }
        /// <summary>Content type: 0 text, 1 photo, 2 video, 3 audio, 4 document, 5 HTML, 6 URL.</summary>
        [JsonPropertyName("Y")] public int ContentType { get; set; }
        [JsonPropertyName("C")] public string InlineContent { get; set; }
        /// <summary>SHA-1 hex of the file, when there is one.</summary>
        [JsonPropertyName("H")] public string Hash { get; set; }
        [JsonPropertyName("Z")] public bool Deleted { get; set; }
        [JsonPropertyName("R")] public string RowVersion { get; set; }
    }

    public class Report
    {
        /// <summary>The pupil's school; the server's own, not on the wire.</summary>
        [JsonIgnore] public int SchoolID { get; set; }
        [JsonPropertyName("S")] public int StudentID { get; set; }
        [JsonPropertyName("D"), JsonConverter(typeof(DateTimeConverter))] public DateTime Date { get; set; }
        [JsonPropertyName("TM")] public int Time { get; set; }
        /// <summary>One character per report item (index 0 absent, 4..6 the dishes).</summary>
        [JsonPropertyName("V")] public string Values { get; set; }
        [JsonPropertyName("ET")] public int EnterTime { get; set; }
        [JsonPropertyName("XT")] public int ExitTime { get; set; }
        [JsonPropertyName("FT")] public string FoodTimes { get; set; }
        [JsonPropertyName("ST")] public string SleepTimes { get; set; }
        [JsonPropertyName("PT")] public string PooTimes { get; set; }
        [JsonPropertyName("F")] public int FoodType { get; set; }
        [JsonPropertyName("MN")] public int FirstDishMenu { get; set; }
        [JsonPropertyName("SM")] public int SecondDishMenu { get; set; }
        [JsonPropertyName("DM")] public int DessertMenu { get; set; }
        [JsonPropertyName("B")] public string Breakfast { get; set; }
        [JsonPropertyName("N")] public string FoodNote { get; set; }
        [JsonPropertyName("M")] public string Message { get; set; }
        [JsonPropertyName("A")] public string Activity { get; set; }
        [JsonPropertyName("R")] public string RowVersion { get; set; }
    }

    public class Message
    {
        [JsonPropertyName("I")] public int ID { get; set; }
        [JsonPropertyName("L")] public int SchoolID { get; set; }
        [JsonPropertyName("S")] public int? StudentID { get; set; }
        /// <summary>Only sent by the app: the pupils of a message to several.</summary>
        [JsonPropertyName("SL")] public int[] StudentList { get; set; }
        [JsonPropertyName("G")] public int? GroupID { get; set; }
        [JsonPropertyName("T")] public int? TeacherID { get; set; }
        /// <summary>0 direct, 1 school broadcast, 2 group broadcast.</summary>
        [JsonPropertyName("E")] public int MessageType { get; set; }
        [JsonPropertyName("N")] public string SenderName { get; set; }
        /// <summary>0 teacher, 1 parent.</summary>
        [JsonPropertyName("R")] public int Sender { get; set; }
        [JsonPropertyName("P")] public int? ParentID { get; set; }
        [JsonPropertyName("V")] public bool IsPrivate { get; set; }
        [JsonPropertyName("Z")] public bool IsImportant { get; set; }
        [JsonPropertyName("M"), JsonConverter(typeof(DateTimeConverter))] public DateTime Timestamp { get; set; }
        [JsonPropertyName("Y")] public int ContentType { get; set; }
        [JsonPropertyName("C")] public string Text { get; set; }
        [JsonPropertyName("A")] public int? MessageAlbumID { get; set; }
        /// <summary>Only sent by the app: the message whose file this one carries too.</summary>
        [JsonPropertyName("CP")] public int? MessageToCopyID { get; set; }
        /// <summary>The thumbnail of a photo or video message.</summary>
        [JsonPropertyName("B")] public byte[] Thumb { get; set; }
    }

    public class StudentStatistics
    {
        [JsonPropertyName("R")] public int Reports { get; set; }
        [JsonPropertyName("A")] public int Absent { get; set; }
        [JsonPropertyName("F1")] public int FirstDish1 { get; set; }
        [JsonPropertyName("F2")] public int FirstDish2 { get; set; }
        [JsonPropertyName("F3")] public int FirstDish3 { get; set; }
        [JsonPropertyName("F4")] public int FirstDish4 { get; set; }
        [JsonPropertyName("F5")] public int FirstDish5 { get; set; }
        [JsonPropertyName("S1")] public int SecondDish1 { get; set; }
        [JsonPropertyName("S2")] public int SecondDish2 { get; set; }
        [JsonPropertyName("S3")] public int SecondDish3 { get; set; }
        [JsonPropertyName("S4")] public int SecondDish4 { get; set; }
        [JsonPropertyName("S5")] public int SecondDish5 { get; set; }
        [JsonPropertyName("D1")] public int Dessert1 { get; set; }
        [JsonPropertyName("D2")] public int Dessert2 { get; set; }
        [JsonPropertyName("D3")] public int Dessert3 { get; set; }
        [JsonPropertyName("D4")] public int Dessert4 { get; set; }
        [JsonPropertyName("D5")] public int Dessert5 { get; set; }
    }

    /// <summary>What the app sends to sync: per table ID, its newest RowVersion ("" for all).</summary>
    public class SyncStatus
    {
        [JsonPropertyName("D")] public Dictionary<string, string> Status { get; set; }
        [JsonPropertyName("O")] public int OS { get; set; }
        [JsonPropertyName("V")] public string AppVersion { get; set; }
        [JsonPropertyName("I")] public string DeviceInfo { get; set; }
        [JsonPropertyName("N")] public string NotificationKey { get; set; }
    }

    public class SyncTeacher
    {
        [JsonPropertyName("T")] public Teacher Teacher { get; set; }
        [JsonPropertyName("L")] public List<School> School { get; set; }
        [JsonPropertyName("S")] public List<Student> Students { get; set; }
        [JsonPropertyName("G")] public List<Group> Groups { get; set; }
        [JsonPropertyName("C")] public List<CalendarEvent> CalendarEvents { get; set; }
        [JsonPropertyName("F")] public List<FoodMenu> FoodMenus { get; set; }
        [JsonPropertyName("DM")] public List<DeletedMessage> DeletedMessages { get; set; }
        [JsonPropertyName("DC")] public List<Document> Documents { get; set; }
        [JsonPropertyName("R")] public List<Report> Reports { get; set; }
        [JsonPropertyName("MS")] public bool NewMessages { get; set; }
        [JsonPropertyName("TG")] public string TeacherGroups { get; set; }
        [JsonPropertyName("V")] public string AppVersion { get; set; }
        /// <summary>0 none, 1 recommended, 2 compulsory.</summary>
        [JsonPropertyName("U")] public int VersionUpdate { get; set; }
        [JsonPropertyName("AM")] public string AdminMessage { get; set; }
    }

    public class SyncReport
    {
        [JsonPropertyName("F")] public List<FoodMenu> FoodMenus { get; set; }
        [JsonPropertyName("R")] public List<Report> Reports { get; set; }
    }

    /// <summary>The sign-in: user name and the SHA-256 hex of the password.</summary>
    public class SignIn
    {
        [JsonPropertyName("U")] public string Username { get; set; }
        [JsonPropertyName("P")] public string Password { get; set; }
    }

    /// <summary>A family's message to its pupil's teacher (the families' app, stood in).</summary>
    public class FamilyMessage
    {
        [JsonPropertyName("S")] public int StudentID { get; set; }
        [JsonPropertyName("C")] public string Text { get; set; }
        /// <summary>Who writes; "Familia de" and the pupil's first name when absent.</summary>
        [JsonPropertyName("N")] public string SenderName { get; set; }
    }

    /// <summary>
    /// The seed file: the rows (in the wire format) plus what only the server keeps: passwords in
    /// plain text, the teachers' groups and the files (paths relative to the seed file), by row ID.
    /// </summary>
    public class Seed
    {
        public int LatestVersion { get; set; }
        public int MinVersion { get; set; }
        public string AdminMessage { get; set; }
        public List<School> Schools { get; set; } = new List<School>();
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<Student> Students { get; set; } = new List<Student>();
        public List<Teacher> Teachers { get; set; } = new List<Teacher>();
        public List<CalendarEvent> CalendarEvents { get; set; } = new List<CalendarEvent>();
        public List<FoodMenu> FoodMenus { get; set; } = new List<FoodMenu>();
        public List<Document> Documents { get; set; } = new List<Document>();
        public List<Report> Reports { get; set; } = new List<Report>();
        public List<Message> Messages { get; set; } = new List<Message>();
        public Dictionary<int, string> Passwords { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> TeacherGroups { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> Photos { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> DocumentFiles { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> MessageFiles { get; set; } = new Dictionary<int, string>();
    }
}
