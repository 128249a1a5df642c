// Stand-in for Android.Database.ICursor: the rows a content provider answers with
// (Android.Content.ContentResolver.Query).
namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        void Close();
    }
}
