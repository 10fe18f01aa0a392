using System;

namespace bravarex.Core.Search.Store
{
    /// <summary>
    /// Redux action whose only payload is a Guid.
    /// </summary>
    class RemoveRecentSearch : Redux.IAction
    {
        public RemoveRecentSearch(Guid id)
        {
            Id = id;
        }

        /// <summary>
        /// Get-only, so the id is fixed once the action is constructed.
        /// </summary>
        public Guid Id { get; }
    }
}
