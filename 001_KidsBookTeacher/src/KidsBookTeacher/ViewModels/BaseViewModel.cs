/*
 * Base class for view models that raise PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace KidsBookTeacher.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so a setter can call
        /// OnPropertyChanged() with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
