/*
 * Delivers messages by type: Register stores Action<T> handlers under the message type T, and
 * Send<T> invokes the handlers registered under exactly that T, in registration order. This works
 * through the lazily created shared Instance or through any separately constructed messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZentaTec
{
    #region Interface

    public class Messenger
    {
        static Messenger instance;
        public static Messenger Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Messenger();
                }

                return instance;
            }
        }

        /// <summary>
        /// Each list allows duplicates, so a callback registered twice runs twice per Send.
        /// </summary>
        Dictionary<Type, List<ActionWrapper>> messageMap;

        public Messenger()
        {
            messageMap = new Dictionary<Type, List<ActionWrapper>>();
        }

        public void Register<T>(Action<T> callback) where T : IMessage
        {
            var tType = typeof(T);

            if (!messageMap.TryGetValue(tType, out var list))
            {
                messageMap[tType] = new List<ActionWrapper>() { new ActionWrapper(callback) };
            }
            else
            {
                list.Add(new ActionWrapper(callback));
            }
        }

        public void Unregister<T>(Action<T> callback) where T : IMessage
        {
            var tType = typeof(T);

            if (messageMap.TryGetValue(tType, out var list))
            {
                // Only the first matching delegate is removed; with no match, FirstOrDefault gives
                // null and Remove does nothing.
                list.Remove(list.FirstOrDefault(x => Equals(x.Action, callback)));
            }
        }

        public void Send<T>(T message) where T : IMessage
        {
            var tType = typeof(T);
            // Matches typeof(T) as seen at the call site, so a message sent as IMessage reaches no
            // handler registered for its concrete type; ToList snapshots the handlers, so a
            // handler may unregister during dispatch.
            messageMap
                .Where(x => x.Key == tType)
                .SelectMany(x => x.Value)
                .ToList()
                .ForEach(x => (x.Action as Action<T>)(message));
        }

        private class ActionWrapper
        {
            public ActionWrapper(object action)
            {
                Action = action;
            }

            public object Action { get; }
        }
    };

    #endregion
}
