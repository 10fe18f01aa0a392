/*
 * Turns one IMediaMetadata into a sequence of IInformationValue rows, returned as an IEnumerable
 * rather than a list.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Information
{
    public interface IInformationValueFactory
    {
        IEnumerable<IInformationValue> GetInformationValues(IMediaMetadata metadata);
    }
}
