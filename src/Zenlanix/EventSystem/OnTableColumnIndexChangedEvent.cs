/*
 * Relays a sender and two integers to dragColumnEvent subscribers through InvokeDragEvent; the
 * call does nothing when no subscriber is attached.
 */
using System;

namespace Zenlanix.EventSystem
{
    public class OnTableColumnIndexChangedEvent : BaseEvent
    {
        public Action<object, int, int> dragColumnEvent;

        public void InvokeDragEvent(object sender, int parameter, int index)
        {
            dragColumnEvent?.Invoke(sender, parameter, index);
        }
    }
}
