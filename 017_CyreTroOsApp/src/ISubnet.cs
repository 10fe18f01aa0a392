/*
 * Disposable subnet entry with a name, a 32-bit unsigned form, selected and connected flags, and a
 * Select call.
 */
using System;

namespace CyreTro.Os.App
{
    public interface ISubnet : IDisposable
    {
        string Name { get; }
        UInt32 AsUint { get; }
        bool Selected { get; }
        bool Connected { get; }

        void Select();
    }
}
