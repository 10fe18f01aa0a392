/*
 * Describes moving items from FromIndex to ToIndex and derives the index the items land after.
 */
using System.Collections;

namespace bravarex.Core.Common
{
    public struct MoveCommandParameters
    {
        public readonly int FromIndex;
        public readonly IEnumerable Items;
        public readonly int ToIndex;

        /// <summary>
        /// The index is one lower for a move toward the front. For example, from 5 to 2 gives 1,
        /// while from 2 to 5 gives 5.
        /// </summary>
        public int AfterIndex
        {
            get
            {
                int afterIndex = ToIndex;

                if (ToIndex < FromIndex)
                {
                    afterIndex--;
                }

                return afterIndex;
            }
        }

        public MoveCommandParameters(IEnumerable items, int fromIndex, int toIndex)
        {
            Items = items;
            FromIndex = fromIndex;
            ToIndex = toIndex;
        }
    }
}
