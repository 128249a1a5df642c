using KidsBookTeacher.ViewModels;

namespace KidsBookTeacher.Pages
{
    /// <summary>A pupil's row in the meal wizard: its values follow the header buttons. The roll call uses Value for absent (1).</summary>
    public class ReportWizardItem : BaseViewModel
    {
        int _value;
        int _value2;

        public int StudentID { get; set; }
        public string Name { get; set; }
        /// <summary>False when the pupil has no first value on that tab (breakfast liquid is only for Food pupils).</summary>
        public bool ValueEnabled { get; set; } = true;

        public int Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged(); }
        }

        public int Value2
        {
            get { return _value2; }
            set { _value2 = value; OnPropertyChanged(); }
        }
    }
}
