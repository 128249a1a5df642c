/*
 * Represents a chat message that lives both in SQLite table Messages2 and in sync JSON, with some
 * members present in only one of them. Members marked [Ignore] (StudentList, MessageToCopyID,
 * Thumb) travel only in JSON, while [JsonIgnore] members such as PhotoFilename, IsThumb, ServerID
 * and Readed stay local. The computed properties resolve on-disk image paths and build a cached
 * header line for display.
 */
using System;
using SQLite;
using Newtonsoft.Json;
using Dortatro.Utils;
using Dortatro.Media;
using System.IO;

namespace KidsBookTeacher.Model
{
    [Table("Messages2")]
    public class Message
    {
        /// <summary>
        /// DefaultValueHandling.Ignore means a message still holding ID 0 is serialized without the
        /// "I" key; AutoIncrement assigns the local ID when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("_id"), JsonProperty("I", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ID { get; set; }
        [JsonProperty("L")]
        public int SchoolID { get; set; }
        /// <summary>
        /// StudentID and GroupID are indexed columns and are left out of the JSON when null.
        /// </summary>
        [JsonProperty("S", NullValueHandling = NullValueHandling.Ignore), Indexed]
        public int? StudentID { get; set; }
        [Ignore, JsonProperty("SL", NullValueHandling = NullValueHandling.Ignore)]
        public int[] StudentList { get; set; }
        [JsonProperty("G",NullValueHandling = NullValueHandling.Ignore), Indexed]
        public int? GroupID { get; set; }
        [JsonProperty("T", NullValueHandling = NullValueHandling.Ignore)]
        public int? TeacherID { get; set; }
        [JsonProperty("E", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public MessageTypeEnum MessageType { get; set; }
        [JsonProperty("N", NullValueHandling = NullValueHandling.Ignore)]
        public string SenderName { get; set; }
        [JsonProperty("R", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public MessageSenderEnum Sender { get; set; }
        [JsonProperty("P", NullValueHandling = NullValueHandling.Ignore)]
        public int? ParentID { get; set; }
        [JsonProperty("V", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsPrivate { get; set; }
        [JsonProperty("Z", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsImportant { get; set; }
        [JsonProperty("M", DefaultValueHandling = DefaultValueHandling.Ignore), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime Timestamp { get; set; }
        [JsonProperty("Y", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public MessageContentType ContentType { get; set; }
        [JsonProperty("C", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }
        [JsonProperty("A", NullValueHandling = NullValueHandling.Ignore)]
        public int? MessageAlbumID { get; set; }

        [Ignore, JsonProperty("CP", NullValueHandling = NullValueHandling.Ignore)]        
        public int? MessageToCopyID { get; set; }
        
        // Photo or Video Filename
        [JsonIgnore]
        public string PhotoFilename { get; set; }

        // Needed for download Thumb images
        [JsonIgnore]
        public bool IsThumb { get; set; }

        // Needed for download Thumb images
        [JsonIgnore]
        public int ServerID { get; set; }

        [JsonIgnore]
        public bool Readed { get; set; }

        [Ignore, JsonProperty("B", NullValueHandling = NullValueHandling.Ignore)]       
        public byte[] Thumb { get; set; }

        /// <summary>
        /// Backing cache for DisplayTitle; once filled it is never reset, so later changes to
        /// sender, type, flags or timestamp do not alter the title.
        /// </summary>
        string _displaytitle;

        [Ignore, JsonIgnore]
        public string ImageFileName
        {
            get
            {
                // Only return imagefilename when PhotoFile exists
                if (!String.IsNullOrEmpty(PhotoFilename))
                {
                    // Path.GetFileName drops any folder in PhotoFilename, so "x/abc.jpg" resolves
                    // to abc.jpg inside App.PhotoFolderPath; a downloaded photo takes precedence
                    // over a thumbnail.
                    return Path.Combine(App.PhotoFolderPath, Path.GetFileName(PhotoFilename));
                }                            

                // else, return Thumb file if exists
                if (IsThumb)
                {
                    // If isthumb, original file is not downloaded
                    return Path.Combine(App.ThumbsFolderPath, ServerID.ToString() + ".jpg");
                }                

                return null;                
            }
        }

        [Ignore, JsonIgnore]
        public string ThumbFileName
        {
            get
            {
                // Depends only on ContentType, not on IsThumb, so a photo or video with ServerID
                // 42 always maps to 42.jpg in App.ThumbsFolderPath, whether or not that file
                // exists.
                if (ContentType == MessageContentType.Video || ContentType == MessageContentType.Photo)
                {
                    return Path.Combine(App.ThumbsFolderPath, ServerID.ToString() + ".jpg");                    
                }
                return null;
            }
        }
        
        [Ignore, JsonIgnore]
        public bool IsImageVisible
        {
            get
            {
                // True in exactly the cases where ImageFileName returns a path rather than null.
                return (!String.IsNullOrEmpty(PhotoFilename) || IsThumb);
            }
        }

        [Ignore, JsonIgnore]
        public string DisplayTitle
        {
            get
            {
                if (_displaytitle == null)
                {
                    // Broadcast takes precedence over BroadcastGroup, and both take precedence
                    // over IsPrivate, and the important marker goes in front of any prefix: an
                    // important Broadcast from "Tutor" at 09:05 becomes "❗ CENTRO - Tutor - 9:05".
                    string displaytitle = SenderName;
                    if (MessageType == MessageTypeEnum.Broadcast)
                    {
                        displaytitle = "CENTRO - " + displaytitle;
                    }
                    else if (MessageType == MessageTypeEnum.BroadcastGroup)
                    {
                        displaytitle = "AULA - " + displaytitle;
                    }
                    else if (IsPrivate)
                    {
                        displaytitle = "PRIVADO - " + displaytitle;
                    }

                    if (IsImportant)
                    {
                        displaytitle = "❗ " + displaytitle;
                    }
                    // H:mm prints the hour in 24-hour form without a leading zero, so 14:30 stays
                    // "14:30" and 09:05 shows as "9:05".
                    _displaytitle = displaytitle + String.Format(" - {0:H:mm}", Timestamp);
                }
                return _displaytitle;
            }
        }
    }
}
