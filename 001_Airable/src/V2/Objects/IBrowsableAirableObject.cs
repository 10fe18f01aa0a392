// An object with content to browse.
namespace Airable.V2.Objects
{
    public interface IBrowsableAirableObject : IAirableObject
    {
        AirableObjectCollection BrowseContent { get; }
    }
}
