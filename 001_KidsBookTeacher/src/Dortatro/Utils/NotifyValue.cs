/*
 * Small observable wrappers that let a view bind to a single int or string and redraw when it
 * changes.
 */
using System.ComponentModel;

namespace Dortatro.Utils
{
    /// <summary>An int that bound views follow.</summary>
    public class NotifyInt : INotifyPropertyChanged
    {
        int _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public NotifyInt(int value)
        {
            _value = value;
        }

        public int Value
        {
            get { return _value; }
            // Raises PropertyChanged on every set, even when the new value equals the old one.
            set
            {
                _value = value;
                // With no subscribers, the event is null and nothing happens.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }

    /// <summary>A string that bound views follow; Notify redraws them when what it names changed.</summary>
    public class NotifyString : INotifyPropertyChanged
    {
        string _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public NotifyString(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                Notify();
            }
        }

        /// <summary>
        /// Raises the same event as the setter without touching _value.
        /// </summary>
        public void Notify()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
}
