using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Refit;
using Dortatro.Dtos;
using KidsBookTeacher.Model;

namespace KidsBook.WebAPI
{
    /// <summary>The school server's calls. Every call carries the session token (WebAPI's handler).</summary>
    public interface IWebAPI
    {
        [Get("/api/teacher")]
        Task<Teacher> GetTeacher();

        /// <summary>Teacher data and every school row newer than the status of each table.</summary>
        [Post("/api/teacher/status")]
        Task<SyncTeacherDTO> GetTeacherStatus([Body] SyncStatusDTO status);

        /// <summary>Food menus and reports newer than the status.</summary>
        [Post("/api/reports/status")]
        Task<SyncReportDTO> GetReportsStatus([Body] Dictionary<string, string> status);

        /// <summary>Stores the reports and answers the reports newer than the status.</summary>
        [Post("/api/reports")]
        Task<List<Report>> SendReports([Body] Report[] reports, [Query] string status);

        [Get("/api/students/{id}/photo")]
        Task<HttpResponseMessage> GetStudentPhoto(int id);

        [Put("/api/students/{id}/photo")]
        Task<bool> SetStudentPhoto(int id, [Body] byte[] photo, CancellationToken cancellationToken);

        /// <summary>The pupil's kid code and PIN for the families' app.</summary>
        [Get("/api/students/{id}/kidcode")]
        Task<Tuple<string, string>> GetKidCode(int id);

        [Get("/api/students/{id}/statistics")]
        Task<StudentStatistics> GetStudentStatistics(int id);

        [Multipart]
        [Put("/api/students/{id}/notes")]
        Task<bool> SetStudentNotes(int id, [AliasAs("notes")] string notes, [AliasAs("comments")] string comments);

        [Multipart]
        [Put("/api/groups/{id}/activity")]
        Task<bool> SetGroupActivity(int id, [AliasAs("activity")] string activity);

        [Get("/api/documents/{id}")]
        Task<HttpResponseMessage> GetDocument(int id);

        /// <summary>Returns the new document's ID, or -1.</summary>
        [Post("/api/documents")]
        Task<int> AddDocument([Body] Document document);

        [Put("/api/documents")]
        Task<bool> UpdateDocument([Body] Document document);

        [Delete("/api/documents/{id}")]
        Task<bool> RemoveDocument(int id);

        /// <summary>Adds or changes (or, with Deleted, removes) an event; returns its ID, or -1.</summary>
        [Post("/api/events")]
        Task<int> SetCalendarEvent([Body] CalendarEvent calendarEvent);

        /// <summary>Adds or changes (or, with Deleted, removes) a day's menu; returns its ID, or -1.</summary>
        [Post("/api/menus")]
        Task<int> SetMenu([Body] FoodMenu menu);

        /// <summary>Records the teacher's entry (or exit) now, with the phone's location when it has one.</summary>
        [Post("/api/teacher/times")]
        Task<bool> RegisterTime([Query] bool entry, [Query] double? latitude, [Query] double? longitude);

        /// <summary>Messages of the school (or of one pupil) with an ID above since, with their thumbnails.</summary>
        [Get("/api/messages")]
        Task<List<Message>> GetNewMessages([Query] int since, [Query] int? student);

        /// <summary>Sends a message (to StudentList when it is a broadcast); returns its ID, or -1.</summary>
        [Post("/api/messages")]
        Task<int> SendMessage([Body] Message message);

        /// <summary>Sends a message with its file (photo, video, audio or document); returns its ID, or -1.</summary>
        [Multipart]
        [Post("/api/messages/file")]
        Task<int> SendFileMessage([AliasAs("message")] string message, [AliasAs("file")] StreamPart file);

        /// <summary>The whole file of a photo, video, audio or document message.</summary>
        [Get("/api/messages/{id}/file")]
        Task<HttpResponseMessage> GetMessageFile(int id);

        [Delete("/api/messages/{id}")]
        Task<bool> DeleteMessage(int id);
    }
}
