// Stand-in for Xamarin.Essentials MainThread: the phone's main thread is Phone.MainLoop.
using System;
using Phone;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>Runs at once when already on the main thread, else queues it there.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (MainLoop.IsMainThread)
            {
                action();
            }
            else
            {
                MainLoop.Post(action);
            }
        }
    }
}
