/*
 * Holds a fixed title together with the offset and count it was built with. None of the three
 * values can change after construction.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Information
{
    /// <summary>
    /// Default implementation of <see cref="IInformationSection"/>.
    /// </summary>
    public class InformationSection : IInformationSection
    {
        public InformationSection(string title, int offset, int count)
        {
            Title = title;
            Offset = offset;
            Count = count;
        }
        
        public string Title { get; }
        public int Offset { get; }
        public int Count { get; }
    }
}
