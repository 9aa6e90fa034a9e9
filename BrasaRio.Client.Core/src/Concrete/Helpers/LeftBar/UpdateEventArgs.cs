/*
 * Event data carrying one updated value of any type, set once in the constructor.
 */
using System;

namespace BrasaRio.Client.Core.Concrete.Helpers.LeftBar
{
    internal class UpdateEventArgs<T>
        : EventArgs
    {
        public T Updated { get; }

        public UpdateEventArgs(T updated)
        {
            this.Updated = updated;
        }
    }
}
