// Stand-in for Xamarin.Essentials (its served build throws off a phone): MainThread, handing the
// work to Xamarin.Forms' main thread (the running platform's dispatcher).
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
