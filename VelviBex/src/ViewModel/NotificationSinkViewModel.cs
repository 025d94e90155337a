/*
 * Collects notifications sent through the mediator and shows one at a time as CurrentNotification.
 * Each notification lives for its DisplayTime. A timer that ticks once per second counts it down
 * and removes it once it has reached zero. A descriptor whose MessageId is already held replaces
 * the stored one, or removes it when its time is zero. After each change the notification with the
 * highest Type value is chosen, and among equals the one latest in the list wins.
 */
using System;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;

using VelviBex.Mediator;
using VelviBex.Model;

namespace VelviBex.ViewModel
{
    public class NotificationSinkViewModel : ViewModelBase
    {
        #region Constructor

        public NotificationSinkViewModel()
        {
            Notifications = new List<NotificationDescriptor>();
            // Registers for the "NotificationDescriptorSend" message only; MessageNotification
            // casts the args of that message to a NotificationDescriptor.
            Mediator.Mediator.Register(this, new string[] { "NotificationDescriptorSend" });
            Timer = new DispatcherTimer();
            Timer.Tick += Timer_Tick;
            Timer.Interval = new TimeSpan(0, 0, 1);
            Timer.Start();
        }

        #endregion


        #region ViewMethods

        public override void MessageNotification(string message, object args)
        {
            string msg = message;
            if (msg == "NotificationDescriptorSend")
                ProcessNotificationDescriptor((NotificationDescriptor)args);
        }

        public NotificationDescriptor CurrentNotification
        {
            get;
            private set;
        }

        #endregion

        #region Timer

        //  Provide cleanup. Once per second, pull back 1 second from all,
        //  and key off of the zero
        private DispatcherTimer Timer
        {
            get;
            set;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            for (int i = Notifications.Count - 1; i >= 0; i--)
            {
                // A descriptor is removed on the tick after it reaches zero. A 3-second descriptor
                // goes to 2, 1 and then 0, and is removed on the fourth tick. Each descriptor is
                // replaced by a new one rather than changed in place.
                if (Notifications[i].DisplayTime.TotalSeconds == 0)
                    Notifications.RemoveAt(i);
                else
                {
                    Notifications[i] = new NotificationDescriptor(Notifications[i].MessageId, Notifications[i].Message, 
                                                                  Notifications[i].Type, Notifications[i].Mode,
                                                                  Notifications[i].DisplayTime.Subtract(TimeSpan.FromSeconds(1)));
                }
            }
            // The selection is redone on every tick, even when nothing was removed.
            SelectCurrentNotification();
        }

        #endregion

        #region Notifications

        private List<NotificationDescriptor> Notifications
        {
            get;
            set;
        }

        private void ProcessNotificationDescriptor(NotificationDescriptor descriptor)
        {
            //  do we already have it?
            for (int i = 0; i < Notifications.Count; i++)
            {
                if (Notifications[i].MessageId.Equals(descriptor.MessageId))
                {
                    // Sending an existing MessageId with zero time withdraws that notification.
                    // The early return skips reselection, so the displayed notification changes on
                    // the next tick.
                    if (descriptor.DisplayTime.TotalSeconds == 0)
                        Notifications.RemoveAt(i);
                    else
                        Notifications[i] = descriptor;
                    return;
                }
            }
            //  Zero doesn't matter; no clean up needed.
            if (descriptor.DisplayTime.TotalSeconds > 0)
            {
                Notifications.Add(descriptor);
            }
            SelectCurrentNotification();
        }

        //  If we've got an important one, show it.
        //  Otherwise, just display whatever else there is.
        //  If nothing is there, clear.
        private void SelectCurrentNotification()
        {
            int maxType = -1;
            foreach (var notification in Notifications)
            {
                // The enum values of Type are compared as integers, so a higher value means more
                // important.
                if ((int)notification.Type > maxType)
                    maxType = (int)notification.Type;
            }
            // The scan runs from the end, so among notifications of equal Type the most recently
            // added one wins.
            for (int i = Notifications.Count - 1; i >= 0; i--)
            {
                if ((int)Notifications[i].Type == maxType)
                {
                    CurrentNotification = Notifications[i];
                    OnPropertyChanged("CurrentNotification");
                    return;
                }
            }
            // With no notifications left, an empty Notify/Popup descriptor with zero time takes
            // the place of a null value.
            CurrentNotification = new NotificationDescriptor("", "", NotifyTypes.Notify, NotifyMode.Popup, TimeSpan.Zero);
            OnPropertyChanged("CurrentNotification");
        }

        #endregion
    }
}
