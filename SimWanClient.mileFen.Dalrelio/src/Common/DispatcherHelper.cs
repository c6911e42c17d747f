using System;
using System.Windows;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action at once on the UI thread; from another thread it is queued there.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
