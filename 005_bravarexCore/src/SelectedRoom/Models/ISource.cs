/*
 * Describes a playable source by its ID, UDN, name, type and system name.
 */
namespace bravarex.Core.SelectedRoom.Models
{
    internal interface ISource
    {
        string Id { get; }

        string Udn { get; }

        string Name { get; }

        string Type { get; }

        string SystemName { get; }

        void Play();
    }
}
