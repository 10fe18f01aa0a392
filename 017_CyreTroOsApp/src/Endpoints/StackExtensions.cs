using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public static class StackExtensions
    {
        /// <summary>Pushes the items last to first, so the first item is popped first.</summary>
        public static void PushRange<T>(this Stack<T> aStack, IEnumerable<T> aItems)
        {
            foreach (T item in aItems.Reverse())
                aStack.Push(item);
        }
    }
}
