/*
 * Static publish/subscribe bus keyed by message name. Register adds a colleague to the list for a
 * name and skips duplicates; UnRegister removes it from every list. NotifyColleagues copies the
 * list under the lock and then calls each colleague outside it, so a handler can register or
 * unregister during delivery without a deadlock or a changed collection. The send helpers wrap
 * their arguments for fixed names, and receivers must cast args back to the same tuple types.
 */
using System;
using System.Collections.Generic;
using VelviBex.Model;

namespace VelviBex.Mediator
{
    /// <summary>
    /// Application-wide message bus: colleagues register for message names and receive every
    /// message sent under those names.
    /// </summary>
    public static class Mediator
    {
        /// <summary>
        /// Shared by all threads, so every access goes through lock(Colleagues). A list stays in
        /// the map after its last colleague is removed.
        /// </summary>
        private static readonly Dictionary<string, List<IColleague>> Colleagues = new Dictionary<string, List<IColleague>>();

        public static void Register(IColleague colleague, string message)
        {
            lock (Colleagues)
            {
                List<IColleague> list;
                if (!Colleagues.TryGetValue(message, out list))
                    Colleagues[message] = list = new List<IColleague>();
                // A colleague registered twice for a name still gets each message once.
                if (!list.Contains(colleague))
                    list.Add(colleague);
            }
        }

        public static void Register(IColleague colleague, string[] messages)
        {
            // A repeated name in the array is registered only once, by the check in the
            // single-name overload.
            foreach (var message in messages)
                Register(colleague, message);
        }

        /// <summary>
        /// Removes the colleague from every message it registered for.
        /// </summary>
        public static void UnRegister(IColleague colleague)
        {
            lock (Colleagues)
            {
                foreach (var list in Colleagues.Values)
                    list.Remove(colleague);
            }
        }

        /// <summary>
        /// Hands the message to each colleague registered for it, in registration order.
        /// </summary>
        public static void NotifyColleagues(string message, object args)
        {
            IColleague[] receivers;
            lock (Colleagues)
            {
                List<IColleague> list;
                // A message nobody registered for is dropped without error.
                if (!Colleagues.TryGetValue(message, out list))
                    return;
                // Snapshot taken under the lock. Delivery then runs on the sender's thread without
                // the lock, so a colleague removed in the meantime can still receive this message.
                receivers = list.ToArray();
            }
            foreach (var colleague in receivers)
                colleague.MessageNotification(message, args);
        }

        public static void NotificationMessageSend(NotificationDescriptor descriptor)
        {
            NotifyColleagues(MediatorMessages.NotificationDescriptorSend, descriptor);
        }

        public static void UIMessageSend(string message, string detail, UIMessageTypes type)
        {
            // Receivers cast args to Tuple<string, string, UIMessageTypes>, holding message,
            // detail and type.
            NotifyColleagues(MediatorMessages.UIMessageSend, Tuple.Create(message, detail, type));
        }

        public static void ContextHelpContentSend(string rootDirectory, string relativePath)
        {
            // Carried as Tuple<string, string>: the root folder first, then the relative path.
            NotifyColleagues(MediatorMessages.ContextHelpContentSend, Tuple.Create(rootDirectory, relativePath));
        }
    }
}
