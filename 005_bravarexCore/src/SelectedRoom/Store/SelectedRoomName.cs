/*
 * Redux action carrying a room name, set once in the constructor and read back through Name.
 */
using meldaTo;

using CyreTro.Os.App;

using CyreTro.Os.JalleNex;

using Redux;
using System.Reactive.Linq;


namespace bravarex.Core.SelectedRoom.Store
{
    class SelectedRoomName : IAction
    {
        public SelectedRoomName(string name)
        {
            Name = name;
        }
        public string Name { get; }
    }
}
