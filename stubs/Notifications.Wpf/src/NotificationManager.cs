// Stand-in of Notifications.Wpf's NotificationManager for building and running the BrasaRio client without
// the vendor's library: the content is added on the UI thread to the loaded areas of that name and taken
// away when its time expires (an infinite time keeps it until it is clicked).
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Notifications.Wpf.Controls;

namespace Notifications.Wpf
{
    public class NotificationManager
    {
        public void Show(object content, string areaName, TimeSpan expirationTime)
        {
            var dispatcher = Application.Current?.Dispatcher;
            dispatcher?.BeginInvoke((Action)(() =>
            {
                foreach (var area in NotificationArea.LoadedAreas.Where(a => a.Name == areaName).ToList())
                {
                    area.Items.Add(content);
                    if (expirationTime == Timeout.InfiniteTimeSpan)
                        continue;

                    var timer = new DispatcherTimer { Interval = expirationTime };
                    timer.Tick += (sender, e) =>
                    {
                        timer.Stop();
                        area.Items.Remove(content);
                    };
                    timer.Start();
                }
            }));
        }
    }
}
