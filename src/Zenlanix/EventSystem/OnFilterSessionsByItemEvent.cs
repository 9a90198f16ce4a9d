/*
 * Forwards an item and an on/off flag to filteringEvent subscribers, and does nothing when none
 * are attached.
 */
using System;

namespace Zenlanix.EventSystem
{
    public class OnFilterSessionsByItemEvent : BaseEvent
    {
        public Action<object, bool> filteringEvent;

        public void InvokeFiltering(object obj, bool on)
        {
            filteringEvent?.Invoke(obj, on);
        }
    }
}
