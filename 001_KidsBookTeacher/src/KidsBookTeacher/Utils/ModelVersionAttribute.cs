using System;

namespace KidsBookTeacher.Utils
{
    /// <summary>
    /// Marks a model synced with the server: TableID names it in the sync status, Key is the
    /// column that ties its rows to a school, ModelVersion changes when its columns change.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModelVersionAttribute : Attribute
    {
        public string TableID { get; set; }
        public string Key { get; set; }
        public string ModelVersion { get; set; }
    }
}
