using System.Linq;
using Dortatro.Utils;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;

namespace KidsBookTeacher.ViewModels
{
    /// <summary>The classroom tab of the current group: its activity and its documents and links.</summary>
    class ClassroomViewModel : BaseViewModel
    {
        static ClassroomViewModel _instance;
        int _selectedfolder;

        public static ClassroomViewModel Instance
        {
            get
            {
                if (_instance == null) _instance = new ClassroomViewModel();
                return _instance;
            }
        }

        public NotifyList<Document> Documents { get; } = new NotifyList<Document>();

        public bool IsEmptyDocuments => Documents.Count == 0;

        /// <summary>Any teacher of the group may add links to it.</summary>
        public bool CanEdit => true;

        /// <summary>0 shows the activity, 1 the documents.</summary>
        public int SelectedFolder
        {
            get { return _selectedfolder; }
            set { _selectedfolder = value; OnPropertyChanged(); }
        }

        /// <summary>Lists the group's documents that are not deleted, newest first.</summary>
        public void LoadData()
        {
            Documents.Clear();
            var group = MasterViewModel.Instance.CurrentGroup;
            if (group != null)
            {
                Documents.AddRange(DBManager.getDB().Database.Table<Document>()
                    .Where(x => !x.Deleted && x.GroupID == group.ID)
                    .OrderByDescending(x => x.Date).ToList());
            }
            Documents.Notify();
            OnPropertyChanged(nameof(IsEmptyDocuments));
        }

        /// <summary>Stores the document as the server now has it and shows the list again.</summary>
        public void SaveDocument(Document document)
        {
            DBManager.getDB().Database.InsertOrReplace(document);
            LoadData();
        }
    }
}
