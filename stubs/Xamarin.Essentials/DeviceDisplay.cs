// Stand-in for Xamarin.Essentials DeviceDisplay: the phone's screen keeps on or may turn off; the
// change is written on the phone's screen log.
using Phone;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        static bool keepScreenOn;

        public static bool KeepScreenOn
        {
            get => keepScreenOn;
            set
            {
                if (keepScreenOn != value)
                {
                    keepScreenOn = value;
                    Screen.Log(value ? "[pantalla] siempre encendida" : "[pantalla] puede apagarse");
                }
            }
        }
    }
}
