/*
 * Checks how `DataModelManager` reports each table's sync point. A table reports "" until its
 * model version is saved. After that it reports the newest row version for its school, or the
 * version given when the table type was added. Overwriting the stored model status resets the
 * table to "".
 */
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using Xunit;

namespace KidsBookTeacher.Tests
{
    public class SyncStatusTests
    {
        [Fact]
        public void TablesComeWholeUntilTheirModelVersionIsSyncedThenFromTheNewestRow()
        {
            // Group 91 belongs to school 8 and has a higher version. It must be ignored by a
            // manager built for school 9.
            var db = AppDatabase.Open();
            db.InsertOrReplace(new Group { ID = 90, SchoolID = 9, Name = "Aula", RowVersion = "0000000005" });
            db.InsertOrReplace(new Group { ID = 91, SchoolID = 8, Name = "Otra", RowVersion = "0000000007" });
            var status = new DataModelManager(9);
            status.AddTableType(typeof(Group));
            // `Report` is added with an explicit version, and the result expects it under the key
            // "P".
            status.AddTableType(typeof(Report), "0000000003");

            var first = status.getStatus();
            status.SaveModelStatus();
            var synced = status.getStatus();
            // This row is written with key "G-9", meaning table G for school 9, and a different
            // model version. `getStatus` should then treat the group table as unsynced again.
            db.InsertOrReplace(new ModelStatus { Key = "G-9", ModelVersion = "0" });
            var changed = status.getStatus();

            Assert.Equal(new[] { "", "" }, new[] { first["G"], first["P"] });
            Assert.Equal(new[] { "0000000005", "0000000003" }, new[] { synced["G"], synced["P"] });
            Assert.Equal("", changed["G"]);
        }
    }
}
