/*
 * Signed int minimum and maximum lengths for a string value.
 */
namespace CyreTro.Os.App
{
    public interface IStringValueMetadata
    {
        int MinLength { get; }
        int MaxLength { get; }
    }
}
