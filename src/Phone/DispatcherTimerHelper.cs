/*
 * Runs an action once after a delay by starting a DispatcherTimer that stops itself after its
 * first tick.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ElmeLin.Phone
{
    public class DispatcherTimerHelper
    {
        public static void On(TimeSpan interval, Action action)
        {
            DispatcherTimer dispatcherTimer = new DispatcherTimer {Interval = interval};
            dispatcherTimer.Tick += (s, args) =>
                                        {
                                            action();
                                            // Stopping after the action makes the timer one-shot;
                                            // the tick lambda captures the timer so that it can
                                            // stop itself.
                                            dispatcherTimer.Stop();
                                        };
            dispatcherTimer.Start();
        }

        public static void OnWithDispatcher(TimeSpan interval, Action action)
        {
            // Creating and starting the timer is queued onto the UI dispatcher, so this can be
            // called from any thread. The delay counts from when that queued work runs, not from
            // the call.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                         {
                                                             DispatcherTimer dispatcherTimer = new DispatcherTimer { Interval = interval };
                                                             dispatcherTimer.Tick += (s, args) =>
                                                             {
                                                                 action();
                                                                 dispatcherTimer.Stop();
                                                             };
                                                             dispatcherTimer.Start();
                                                         });
        }
    }
}
