/*
 * Describes a school document both as a sqlite-net row in table Document3 and as a JSON object
 * with one-letter keys, and derives display helpers from it. The name and icon helpers read Name,
 * ContentType and InlineContent for listing, while GetFilename builds the local storage path from
 * ID and ContentType alone.
 */
using System;
using Newtonsoft.Json;
using KidsBookTeacher.Utils;
using Dortatro.Utils;
using Dortatro.Media;
using SQLite;
using System.IO;

namespace KidsBookTeacher.Model
{
    [Table("Document3")]
    [ModelVersion(TableID = "D", Key = "SchoolID", ModelVersion = "1")]
    public class Document
    {
        [PrimaryKey, Column("_id"), JsonProperty("I")]
        public int ID { get; set; }
        [JsonProperty("S")]
        public int SchoolID { get; set; }
        [JsonProperty("G")]
        public int? GroupID { get; set; }
        [JsonProperty("M")]
        public int? MenuType { get; set; }
        [JsonProperty("D"), JsonConverter(typeof(CustomDateConverter))]
        public DateTime Date { get; set; }
        [JsonProperty("T")]
        public DocumentType DocType { get; set; }
        [JsonProperty("N")]
        public string Name { get; set; }
        [JsonProperty("Y")]
        public MessageContentType ContentType { get; set; }
        [JsonProperty("C")]
        public string InlineContent { get; set; }        
        [JsonProperty("H", NullValueHandling = NullValueHandling.Ignore)]
        public string Hash { get; set; }   
        [JsonProperty("Z")]
        public bool Deleted { get; set; }
        [JsonProperty("R")]
        public string RowVersion { get; set; }

        /// <summary>
        /// [Ignore] keeps this computed value out of the table; a Name of "notes.pdf" yields
        /// "notes", and a null or whitespace Name yields an empty string.
        /// </summary>
        [Ignore]
        public string FileNameWithoutExtension
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Name))
                {
                    return Path.GetFileNameWithoutExtension(Name);
                }
                return "";
            }
        }

        [Ignore]
        public string IconFromExtension
        {
            get
            {
                // Photo gives the image icon, a URL containing "youtube" or "youtu.be" in any
                // letter case gives the video icon, any other URL gives the web icon, and all
                // other content types give the document icon.
                switch (ContentType)
                {
                    case MessageContentType.Photo:
                        return "ic_image2.png";
                    case MessageContentType.URL:
                        if (InlineContent.ToLower().Contains("youtube") || InlineContent.ToLower().Contains("youtu.be"))
                        {
                            return "ic_youtube2.png";
                        }
                        return "ic_web2.png";                        
                }

                return "ic_document.png";                
            }
        }

        public string GetFilename()
        {
            // Name plays no part in the path: ID 7 maps to "7" plus the extension for its content
            // type inside App.DocumentFolderPath.
            return Path.Combine(App.DocumentFolderPath, ID.ToString() + DocumentUtils.GetFileExtension(ContentType));
        }
    }  
}
