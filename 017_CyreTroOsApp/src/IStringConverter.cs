/*
 * Two-way conversion between a value of T and its string form.
 */
namespace CyreTro.Os.App
{
    public interface IStringConverter<T>
    {
        string ToString(T aValue);
        T FromString(string aValue);
    }
}
