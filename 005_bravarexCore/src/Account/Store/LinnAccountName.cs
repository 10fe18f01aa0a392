/*
 * Redux action carrying one account name, fixed at construction.
 */
using Redux;

namespace bravarex.Core.Account.Store
{
    internal class LinnAccountName : IAction
    {
        public LinnAccountName(string name)
        {
            Name = name;
        }
        public string Name { get; }
    }
}
