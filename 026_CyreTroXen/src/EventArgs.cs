/*
 * Wraps one value of any type as event arguments; the value is set only by the constructor.
 */
using System;

namespace CyreTro.Xen
{
    public class EventArgs<T> : EventArgs
    {
        public T Data { get; private set; }
        public EventArgs(T aData)
        {
            Data = aData;
        }
    }
}
