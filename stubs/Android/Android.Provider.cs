// Stand-in for Android.Provider.Settings: the settings screens an intent can open (the phone
// shows them through Android.Content.Context.StartActivity).
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
    }
}
