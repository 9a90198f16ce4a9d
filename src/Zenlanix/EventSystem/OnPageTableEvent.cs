/*
 * Stores the latest page index and column count, then passes both to pageEvent subscribers. The
 * properties keep those values even when nobody is subscribed.
 */
using System;

namespace Zenlanix.EventSystem
{
    public class OnPageTableEvent : BaseEvent
    {
        public Action<int, int> pageEvent;
        public int PageIndex { get; private set; }
        public int MaxColumns { get; private set; }

        public void InvokePaging(int page, int max)
        {
            PageIndex = page;
            MaxColumns = max;

            pageEvent?.Invoke(PageIndex, MaxColumns);
        }
    }
}
