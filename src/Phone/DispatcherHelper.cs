/*
 * Runs actions on the UI dispatcher. BeginInvokeOnUIThread runs the action at once when already on
 * the UI thread and queues it otherwise, while the second method always queues it behind pending
 * work.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ElmeLin.Phone
{
    public class DispatcherHelper
    {
        public static void BeginInvokeOnUIThread(Action action)
        {
            Dispatcher ui = Deployment.Current.Dispatcher;
            if (!ui.CheckAccess())
            {
                ui.BeginInvoke(action);
            }else{
                action();   
            }
        }

        public static void BeginInvokeOnUIThreadAtEndOfQueue(Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
