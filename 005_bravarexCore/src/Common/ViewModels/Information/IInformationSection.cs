/*
 * A titled section described by two integers, Offset and Count, with no bounds enforced by this
 * interface.
 */
namespace bravarex.Core.Common.ViewModels.Information
{
    public interface IInformationSection
    {
        string Title { get; }

        int Offset { get; }

        int Count { get; }
    }
}
