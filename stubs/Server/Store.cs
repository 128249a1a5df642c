// Stand-in of the school's server: its store, in memory, seeded from a data file. Every write
// takes a new RowVersion from one counter (10 digits, so versions sort as strings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Server
{
    /// <summary>A stored file and the MIME type it is served with.</summary>
    public record StoredFile(byte[] Bytes, string ContentType);

    /// <summary>A teacher's entry or exit as recorded, with the phone's location when sent.</summary>
    public record TimeRecord(int TeacherID, DateTime Time, bool Entry, double? Latitude, double? Longitude);

    public enum DeleteResult
    {
        Deleted,
        NotFound,
        Forbidden
    }

    public class Store
    {
        const int Parent = 1;
        const int Photo = 1;
        const int Video = 2;
        const int PermissionAccessAllGroups = 1;
        const int PermissionDeleteMessages = 8;
        const int RegisterWithGeoLocalization = 2;

        readonly object _lock = new object();
        long _version;
        /// <summary>Message IDs are never reused, deleted ones included.</summary>
        int _lastMessageID;

        public int LatestVersion { get; set; }
        public int MinVersion { get; set; }
        public string AdminMessage { get; set; }

        readonly List<School> _schools;
        readonly List<Group> _groups;
        readonly List<Student> _students;
        readonly List<Teacher> _teachers;
        readonly List<CalendarEvent> _events;
        readonly List<FoodMenu> _menus;
        readonly List<Document> _documents;
        readonly List<Report> _reports;
        readonly List<Message> _messages;
        readonly List<DeletedMessage> _deletedMessages = new List<DeletedMessage>();
        readonly List<TimeRecord> _timeRecords = new List<TimeRecord>();

        readonly Dictionary<int, string> _passwords;
        readonly Dictionary<int, string> _teacherGroups;
        readonly Dictionary<int, byte[]> _photos = new Dictionary<int, byte[]>();
        readonly Dictionary<int, StoredFile> _documentFiles = new Dictionary<int, StoredFile>();
        readonly Dictionary<int, StoredFile> _messageFiles = new Dictionary<int, StoredFile>();
        readonly Dictionary<int, Tuple<string, string>> _kidCodes = new Dictionary<int, Tuple<string, string>>();
        readonly Dictionary<string, int> _tokens = new Dictionary<string, int>();
        /// <summary>Per teacher, the newest message ID handed to them.</summary>
        readonly Dictionary<int, int> _messagesSeen = new Dictionary<int, int>();
        /// <summary>The thumbnail of a video message when the app sends none (no frame can be taken here).</summary>
        readonly byte[] _videoThumb;

        public Store(string seedFile)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(seedFile));
            Seed seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile), Json.Options);
            LatestVersion = seed.LatestVersion;
            MinVersion = seed.MinVersion;
            AdminMessage = seed.AdminMessage ?? "";
            _passwords = seed.Passwords;
            _teacherGroups = seed.TeacherGroups;
            string videoThumb = Path.Combine(AppContext.BaseDirectory, "seed", "video.jpg");
            _videoThumb = File.Exists(videoThumb) ? File.ReadAllBytes(videoThumb) : null;

            _schools = seed.Schools;
            _schools.ForEach(x => x.RowVersion = NextVersion());
            _groups = seed.Groups;
            _groups.ForEach(x => x.RowVersion = NextVersion());
            _students = seed.Students;
            foreach (var student in _students)
            {
                if (seed.Photos.TryGetValue(student.ID, out string photo))
                {
                    _photos[student.ID] = File.ReadAllBytes(Path.Combine(folder, photo));
                    student.PhotoVersion = Md5(_photos[student.ID]);
                }
                student.RowVersion = NextVersion();
            }
            _teachers = seed.Teachers;
            _events = seed.CalendarEvents;
            _events.ForEach(x => x.RowVersion = NextVersion());
            _menus = seed.FoodMenus;
            _menus.ForEach(x => x.RowVersion = NextVersion());
            _documents = seed.Documents;
            foreach (var document in _documents)
            {
                if (seed.DocumentFiles.TryGetValue(document.ID, out string file))
                {
                    var stored = new StoredFile(File.ReadAllBytes(Path.Combine(folder, file)), MimeType(document.ContentType));
                    _documentFiles[document.ID] = stored;
                    document.Hash = Convert.ToHexStringLower(SHA1.HashData(stored.Bytes));
                }
                document.RowVersion = NextVersion();
            }
            _reports = seed.Reports;
            foreach (var report in _reports)
            {
                report.SchoolID = _students.First(x => x.ID == report.StudentID).SchoolID;
                report.RowVersion = NextVersion();
            }
            _messages = seed.Messages;
            foreach (var message in _messages)
            {
                if (seed.MessageFiles.TryGetValue(message.ID, out string file))
                {
                    _messageFiles[message.ID] = new StoredFile(File.ReadAllBytes(Path.Combine(folder, file)), MimeType(message.ContentType));
                }
                message.Thumb = Thumbnail(message, _messageFiles.GetValueOrDefault(message.ID));
                _lastMessageID = Math.Max(_lastMessageID, message.ID);
            }
        }

        string NextVersion()
        {
            return (++_version).ToString("D10");
        }

        static string Md5(byte[] bytes)
        {
            return Convert.ToHexStringLower(MD5.HashData(bytes));
        }

        static string MimeType(int contentType)
        {
            switch (contentType)
            {
                case 1: return "image/jpeg";
                case 2: return "video/mp4";
                case 3: return "audio/mpeg";
                case 4: return "application/pdf";
                case 5: return "text/html";
                default: return "application/octet-stream";
            }
        }

        /// <summary>The thumbnail the app sent, else the photo itself; for a video, a still.</summary>
        byte[] Thumbnail(Message message, StoredFile file)
        {
            if (message.ContentType == Photo)
            {
                return message.Thumb ?? file?.Bytes;
            }
            if (message.ContentType == Video)
            {
                return message.Thumb ?? _videoThumb;
            }
            return null;
        }

        static List<T> Newer<T>(IEnumerable<T> rows, Func<T, string> version, Dictionary<string, string> status, string table)
        {
            string since = "";
            if (status != null && status.TryGetValue(table, out string sent) && sent != null)
            {
                since = sent;
            }
            return rows.Where(x => string.CompareOrdinal(version(x), since) > 0).OrderBy(version, StringComparer.Ordinal).ToList();
        }

        Student StudentOf(Teacher teacher, int id)
        {
            return _students.FirstOrDefault(x => x.ID == id && x.SchoolID == teacher.SchoolID);
        }

        // ---- Sessions

        /// <summary>A new token when the user exists and the hash is the SHA-256 of their password.</summary>
        public string SignIn(string username, string hash)
        {
            lock (_lock)
            {
                var teacher = _teachers.FirstOrDefault(x => x.Username == username);
                if (teacher == null || hash == null || !_passwords.TryGetValue(teacher.ID, out string password))
                {
                    return null;
                }
                string expected = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
                if (!string.Equals(expected, hash, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
                _tokens[token] = teacher.ID;
                return token;
            }
        }

        public Teacher TeacherOf(string token)
        {
            lock (_lock)
            {
                return _tokens.TryGetValue(token, out int id) ? _teachers.First(x => x.ID == id) : null;
            }
        }

        // ---- Sync

        public SyncTeacher TeacherStatus(Teacher teacher, SyncStatus status)
        {
            lock (_lock)
            {
                int school = teacher.SchoolID;
                var d = status.Status;
                string groups;
                if ((teacher.Permissions & PermissionAccessAllGroups) != 0)
                {
                    groups = string.Join(",", _groups.Where(x => x.SchoolID == school).Select(x => x.ID));
                }
                else
                {
                    groups = (_teacherGroups.GetValueOrDefault(teacher.ID) ?? "").Replace(" ", "");
                }
                int appVersion = int.TryParse(status.AppVersion, out int v) ? v : int.MaxValue;
                int seen = _messagesSeen.GetValueOrDefault(teacher.ID);
                return new SyncTeacher
                {
                    Teacher = teacher,
                    School = Newer(_schools.Where(x => x.ID == school), x => x.RowVersion, d, "L"),
                    Groups = Newer(_groups.Where(x => x.SchoolID == school), x => x.RowVersion, d, "G"),
                    Students = Newer(_students.Where(x => x.SchoolID == school), x => x.RowVersion, d, "S"),
                    CalendarEvents = Newer(_events.Where(x => x.SchoolID == school), x => x.RowVersion, d, "C"),
                    FoodMenus = Newer(_menus.Where(x => x.SchoolID == school), x => x.RowVersion, d, "F"),
                    DeletedMessages = Newer(_deletedMessages.Where(x => x.SchoolID == school), x => x.RowVersion, d, "X"),
                    Documents = Newer(_documents.Where(x => x.SchoolID == school), x => x.RowVersion, d, "D"),
                    Reports = Newer(_reports.Where(x => x.SchoolID == school), x => x.RowVersion, d, "P"),
                    NewMessages = _messages.Any(x => x.SchoolID == school && x.Sender == Parent && x.ID > seen),
                    TeacherGroups = groups,
                    AppVersion = LatestVersion.ToString(),
                    VersionUpdate = appVersion < MinVersion ? 2 : appVersion < LatestVersion ? 1 : 0,
                    AdminMessage = AdminMessage
                };
            }
        }

        public SyncReport ReportsStatus(Teacher teacher, Dictionary<string, string> status)
        {
            lock (_lock)
            {
                return new SyncReport
                {
                    FoodMenus = Newer(_menus.Where(x => x.SchoolID == teacher.SchoolID), x => x.RowVersion, status, "F"),
                    Reports = Newer(_reports.Where(x => x.SchoolID == teacher.SchoolID), x => x.RowVersion, status, "P")
                };
            }
        }

        /// <summary>Stores each report of a pupil of the school (one per pupil and day) with the time it arrived, then answers the school's reports newer than status.</summary>
        public List<Report> SendReports(Teacher teacher, Report[] reports, string status)
        {
            lock (_lock)
            {
                foreach (var report in reports ?? new Report[0])
                {
                    if (StudentOf(teacher, report.StudentID) == null)
                    {
                        continue;
                    }
                    _reports.RemoveAll(x => x.StudentID == report.StudentID && x.Date.Date == report.Date.Date);
                    report.SchoolID = teacher.SchoolID;
                    report.Time = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                    report.RowVersion = NextVersion();
                    _reports.Add(report);
                }
                var since = new Dictionary<string, string> { ["P"] = status ?? "" };
                return Newer(_reports.Where(x => x.SchoolID == teacher.SchoolID), x => x.RowVersion, since, "P");
            }
        }

        // ---- Pupils and groups

        public byte[] GetPhoto(Teacher teacher, int id)
        {
            lock (_lock)
            {
                return StudentOf(teacher, id) == null ? null : _photos.GetValueOrDefault(id);
            }
        }

        public bool SetPhoto(Teacher teacher, int id, byte[] photo)
        {
            lock (_lock)
            {
                var student = StudentOf(teacher, id);
                if (student == null || photo == null || photo.Length == 0)
                {
                    return false;
                }
                _photos[id] = photo;
                student.PhotoVersion = Md5(photo);
                student.RowVersion = NextVersion();
                return true;
            }
        }

        /// <summary>The pupil's code for the families' app (8 letters or digits) and PIN (4 digits), made once.</summary>
        public Tuple<string, string> KidCode(Teacher teacher, int id)
        {
            lock (_lock)
            {
                if (StudentOf(teacher, id) == null)
                {
                    return null;
                }
                if (!_kidCodes.TryGetValue(id, out var code))
                {
                    const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
                    string kid;
                    do
                    {
                        kid = RandomNumberGenerator.GetString(chars, 8);
                    }
                    while (_kidCodes.Values.Any(x => x.Item1 == kid));
                    code = Tuple.Create(kid, RandomNumberGenerator.GetInt32(10000).ToString("D4"));
                    _kidCodes[id] = code;
                }
                return code;
            }
        }

        /// <summary>Counts over the pupil's reports: absences (V[0] '1') and each dish's rating 1..5 (V[4], V[5], V[6]).</summary>
        public StudentStatistics Statistics(Teacher teacher, int id)
        {
            lock (_lock)
            {
                if (StudentOf(teacher, id) == null)
                {
                    return null;
                }
                var values = _reports.Where(x => x.StudentID == id).Select(x => x.Values ?? "").ToList();
                int count(int index, char digit) => values.Count(x => x.Length > index && x[index] == digit);
                return new StudentStatistics
                {
                    Reports = values.Count,
                    Absent = count(0, '1'),
                    FirstDish1 = count(4, '1'),
                    FirstDish2 = count(4, '2'),
                    FirstDish3 = count(4, '3'),
                    FirstDish4 = count(4, '4'),
                    FirstDish5 = count(4, '5'),
                    SecondDish1 = count(5, '1'),
                    SecondDish2 = count(5, '2'),
                    SecondDish3 = count(5, '3'),
                    SecondDish4 = count(5, '4'),
                    SecondDish5 = count(5, '5'),
                    Dessert1 = count(6, '1'),
                    Dessert2 = count(6, '2'),
                    Dessert3 = count(6, '3'),
                    Dessert4 = count(6, '4'),
                    Dessert5 = count(6, '5')
                };
            }
        }

        public bool SetNotes(Teacher teacher, int id, string notes, string comments)
        {
            lock (_lock)
            {
                var student = StudentOf(teacher, id);
                if (student == null)
                {
                    return false;
                }
                student.TeacherNotes = notes;
                student.Comments = comments;
                student.RowVersion = NextVersion();
                return true;
            }
        }

        public bool SetActivity(Teacher teacher, int id, string activity)
        {
            lock (_lock)
            {
                var group = _groups.FirstOrDefault(x => x.ID == id && x.SchoolID == teacher.SchoolID);
                if (group == null)
                {
                    return false;
                }
                group.Activity = activity;
                group.RowVersion = NextVersion();
                return true;
            }
        }

        // ---- Documents

        public StoredFile DocumentFile(Teacher teacher, int id)
        {
            lock (_lock)
            {
                var document = _documents.FirstOrDefault(x => x.ID == id && x.SchoolID == teacher.SchoolID && !x.Deleted);
                return document == null ? null : _documentFiles.GetValueOrDefault(id);
            }
        }

        /// <summary>A document with no file (a link or inline content); -1 when it has no content.</summary>
        public int AddDocument(Teacher teacher, Document document)
        {
            lock (_lock)
            {
                if (string.IsNullOrWhiteSpace(document.InlineContent))
                {
                    return -1;
                }
                document.ID = _documents.Select(x => x.ID).DefaultIfEmpty(0).Max() + 1;
                document.SchoolID = teacher.SchoolID;
                document.Hash = null;
                document.Deleted = false;
                if (document.Date == default)
                {
                    document.Date = DateTime.Today;
                }
                document.RowVersion = NextVersion();
                _documents.Add(document);
                return document.ID;
            }
        }

        /// <summary>Renames the document.</summary>
        public bool UpdateDocument(Teacher teacher, Document changed)
        {
            lock (_lock)
            {
                var document = _documents.FirstOrDefault(x => x.ID == changed.ID && x.SchoolID == teacher.SchoolID && !x.Deleted);
                if (document == null)
                {
                    return false;
                }
                document.Name = changed.Name;
                document.RowVersion = NextVersion();
                return true;
            }
        }

        /// <summary>Kept as a deleted row, emptied, so the deletion reaches every device.</summary>
        public bool RemoveDocument(Teacher teacher, int id)
        {
            lock (_lock)
            {
                var document = _documents.FirstOrDefault(x => x.ID == id && x.SchoolID == teacher.SchoolID && !x.Deleted);
                if (document == null)
                {
                    return false;
                }
                document.Deleted = true;
                document.Name = "";
                document.InlineContent = "";
                document.Hash = null;
                _documentFiles.Remove(id);
                document.RowVersion = NextVersion();
                return true;
            }
        }

        // ---- Events and menus

        /// <summary>ID 0 adds the event, else it replaces the stored one (a deletion stays as a row with Deleted).</summary>
        public int SetEvent(Teacher teacher, CalendarEvent calendarEvent)
        {
            lock (_lock)
            {
                return Upsert(_events, calendarEvent, teacher.SchoolID, x => x.ID, (x, id) => x.ID = id, x => x.SchoolID,
                    (x, school) => x.SchoolID = school, (x, version) => x.RowVersion = version);
            }
        }

        public int SetMenu(Teacher teacher, FoodMenu menu)
        {
            lock (_lock)
            {
                return Upsert(_menus, menu, teacher.SchoolID, x => x.ID, (x, id) => x.ID = id, x => x.SchoolID,
                    (x, school) => x.SchoolID = school, (x, version) => x.RowVersion = version);
            }
        }

        int Upsert<T>(List<T> rows, T row, int school, Func<T, int> getId, Action<T, int> setId, Func<T, int> getSchool,
            Action<T, int> setSchool, Action<T, string> setVersion)
        {
            int id = getId(row);
            if (id == 0)
            {
                setId(row, rows.Select(getId).DefaultIfEmpty(0).Max() + 1);
            }
            else
            {
                int index = rows.FindIndex(x => getId(x) == id && getSchool(x) == school);
                if (index < 0)
                {
                    return -1;
                }
                rows.RemoveAt(index);
            }
            setSchool(row, school);
            setVersion(row, NextVersion());
            rows.Add(row);
            return getId(row);
        }

        // ---- Time register

        /// <summary>Records the entry or exit now; null when stored, else why not (a teacher who registers with location sent none).</summary>
        public string RegisterTime(Teacher teacher, bool entry, double? latitude, double? longitude)
        {
            lock (_lock)
            {
                if (teacher.RegisterTimesType == RegisterWithGeoLocalization && (latitude == null || longitude == null))
                {
                    return "No se ha podido obtener la ubicación del teléfono";
                }
                _timeRecords.Add(new TimeRecord(teacher.ID, DateTime.Now, entry, latitude, longitude));
                return null;
            }
        }

        // ---- Messages

        /// <summary>The school's messages (or one pupil's) with an ID above since, oldest first.</summary>
        public List<Message> NewMessages(Teacher teacher, int since, int? student)
        {
            lock (_lock)
            {
                var messages = _messages.Where(x => x.SchoolID == teacher.SchoolID && x.ID > since && (student == null || x.StudentID == student))
                    .OrderBy(x => x.ID).ToList();
                if (student == null && messages.Count > 0)
                {
                    _messagesSeen[teacher.ID] = Math.Max(_messagesSeen.GetValueOrDefault(teacher.ID), messages.Last().ID);
                }
                return messages;
            }
        }

        /// <summary>
        /// Stores the teacher's message, one per pupil when it lists pupils; the file is the one sent,
        /// else the file of the message it copies. Returns the first new ID, or -1 with no valid pupil.
        /// </summary>
        public int SendMessage(Teacher teacher, Message message, StoredFile file)
        {
            lock (_lock)
            {
                if (file == null && message.MessageToCopyID != null)
                {
                    var copied = _messages.FirstOrDefault(x => x.ID == message.MessageToCopyID && x.SchoolID == teacher.SchoolID);
                    file = _messageFiles.GetValueOrDefault(message.MessageToCopyID.Value);
                    message.Thumb ??= copied?.Thumb;
                }
                var pupils = new List<int?>();
                if (message.StudentList != null && message.StudentList.Length > 0)
                {
                    pupils.AddRange(message.StudentList.Where(x => StudentOf(teacher, x) != null).Select(x => (int?)x));
                }
                else if (message.StudentID == null || StudentOf(teacher, message.StudentID.Value) != null)
                {
                    pupils.Add(message.StudentID);
                }
                if (pupils.Count == 0)
                {
                    return -1;
                }
                byte[] thumb = Thumbnail(message, file);
                DateTime timestamp = message.Timestamp == default ? DateTime.Now : message.Timestamp;
                int first = -1;
                foreach (int? pupil in pupils)
                {
                    int id = ++_lastMessageID;
                    var student = pupil == null ? null : StudentOf(teacher, pupil.Value);
                    _messages.Add(new Message
                    {
                        ID = id,
                        SchoolID = teacher.SchoolID,
                        StudentID = pupil,
                        GroupID = message.GroupID ?? student?.GroupID,
                        TeacherID = teacher.ID,
                        MessageType = message.MessageType,
                        SenderName = teacher.Name,
                        Sender = 0,
                        ParentID = message.ParentID,
                        IsPrivate = message.IsPrivate,
                        IsImportant = message.IsImportant,
                        Timestamp = timestamp,
                        ContentType = message.ContentType,
                        Text = message.Text,
                        MessageAlbumID = message.MessageAlbumID,
                        Thumb = thumb
                    });
                    if (file != null)
                    {
                        _messageFiles[id] = file;
                    }
                    if (first < 0)
                    {
                        first = id;
                    }
                }
                return first;
            }
        }

        public StoredFile MessageFile(Teacher teacher, int id)
        {
            lock (_lock)
            {
                return _messages.Any(x => x.ID == id && x.SchoolID == teacher.SchoolID) ? _messageFiles.GetValueOrDefault(id) : null;
            }
        }

        /// <summary>Directors delete any message of the school; teachers with DeleteMessages their own.</summary>
        public DeleteResult DeleteMessage(Teacher teacher, int id)
        {
            lock (_lock)
            {
                var message = _messages.FirstOrDefault(x => x.ID == id && x.SchoolID == teacher.SchoolID);
                if (message == null)
                {
                    return DeleteResult.NotFound;
                }
                bool own = message.Sender == 0 && message.TeacherID == teacher.ID;
                if (!teacher.IsDirector && !(own && (teacher.Permissions & PermissionDeleteMessages) != 0))
                {
                    return DeleteResult.Forbidden;
                }
                _messages.Remove(message);
                _messageFiles.Remove(id);
                _deletedMessages.Add(new DeletedMessage
                {
                    ID = _deletedMessages.Select(x => x.ID).DefaultIfEmpty(0).Max() + 1,
                    SchoolID = message.SchoolID,
                    DeletedMessageID = id,
                    RowVersion = NextVersion()
                });
                return DeleteResult.Deleted;
            }
        }

        /// <summary>A family writes to its pupil's teacher; -1 when there is no such pupil.</summary>
        public int FamilyMessage(FamilyMessage family)
        {
            lock (_lock)
            {
                var student = _students.FirstOrDefault(x => x.ID == family.StudentID);
                if (student == null)
                {
                    return -1;
                }
                int id = ++_lastMessageID;
                _messages.Add(new Message
                {
                    ID = id,
                    SchoolID = student.SchoolID,
                    StudentID = student.ID,
                    GroupID = student.GroupID,
                    SenderName = string.IsNullOrWhiteSpace(family.SenderName) ? "Familia de " + student.Name.Split(' ')[0] : family.SenderName,
                    Sender = Parent,
                    Timestamp = DateTime.Now,
                    Text = family.Text ?? ""
                });
                return id;
            }
        }
    }
}
