// Stand-in for Syncfusion.Licensing: no key is ever accepted (there is no valid key for the
// stand-in), so, as the real library does with a missing or invalid key, the first Syncfusion
// control created reports it once on the phone's screen and every control keeps working.
using System.Threading;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static int registered;
        static int reported;

        /// <summary>Records the attempt; the key itself is never accepted.</summary>
        public static void RegisterLicense(string licenseKey)
        {
            Interlocked.Exchange(ref registered, 1);
        }

        /// <summary>Called by every Syncfusion control's constructor; reports only the first time.</summary>
        internal static void ControlCreated()
        {
            if (Interlocked.Exchange(ref reported, 1) != 0)
            {
                return;
            }
            if (Volatile.Read(ref registered) != 0)
            {
                Phone.Screen.Log("[Syncfusion] Licencia no válida: la clave registrada no se acepta");
            }
            else
            {
                Phone.Screen.Log("[Syncfusion] Licencia no válida: no se ha registrado ninguna clave");
            }
        }
    }
}
