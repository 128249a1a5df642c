using System;
using System.Collections.Generic;
using System.Reflection;
using SQLite;
using KidsBookTeacher.Utils;

namespace KidsBookTeacher.Database
{
    /// <summary>
    /// The sync status sent to the server: for each synced table of a school, the newest RowVersion
    /// stored, or "" when the table must come whole (never synced, or its model version changed).
    /// </summary>
    public class DataModelManager
    {
        readonly int _schoolID;
        readonly List<Tuple<ModelVersionAttribute, string, string>> _tables = new List<Tuple<ModelVersionAttribute, string, string>>();

        public DataModelManager(int schoolID)
        {
            _schoolID = schoolID;
        }

        public void AddTableType(Type type)
        {
            AddTableType(type, null);
        }

        /// <summary>A given status replaces the table's newest RowVersion.</summary>
        public void AddTableType(Type type, string status)
        {
            var model = type.GetCustomAttribute<ModelVersionAttribute>();
            var table = type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;
            _tables.Add(Tuple.Create(model, table, status));
        }

        public Dictionary<string, string> getStatus()
        {
            var db = DBManager.getDB().Database;
            var status = new Dictionary<string, string>();
            foreach (var t in _tables)
            {
                string version = "";
                if (IsModelSynced(t.Item1))
                {
                    version = t.Item3 ?? db.ExecuteScalar<string>("SELECT COALESCE(MAX(RowVersion),'') FROM [" + t.Item2 + "] WHERE [" + t.Item1.Key + "] = ?", _schoolID);
                }
                status[t.Item1.TableID] = version;
            }
            return status;
        }

        /// <summary>Records that this school's tables are synced at their current model versions.</summary>
        public void SaveModelStatus()
        {
            var db = DBManager.getDB().Database;
            foreach (var t in _tables)
            {
                db.InsertOrReplace(new ModelStatus { Key = t.Item1.TableID + "-" + _schoolID, ModelVersion = t.Item1.ModelVersion });
            }
        }

        bool IsModelSynced(ModelVersionAttribute model)
        {
            var key = model.TableID + "-" + _schoolID;
            var saved = DBManager.getDB().Database.Table<ModelStatus>().Where(x => x.Key == key).FirstOrDefault();
            return saved != null && saved.ModelVersion == model.ModelVersion;
        }
    }

    /// <summary>Model version last synced for a table of a school.</summary>
    public class ModelStatus
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string ModelVersion { get; set; }
    }
}
