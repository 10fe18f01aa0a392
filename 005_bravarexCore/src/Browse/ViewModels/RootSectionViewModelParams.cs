/*
 * Parameters for a list section that is identified by a tag id and also carries a section content
 * type.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Pins;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
	/// <summary>
	/// Unlike the browse section parameters, ContentType can be set after construction here.
	/// </summary>
	internal class RootSectionViewModelParams : ListEndpointViewModelParams, ISectionViewModelParams
	{
		public ESectionContentType ContentType { get; set; }

		public RootSectionViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title, bool hideHeader, uint tagId, ESectionContentType contentType, bool showTrackArtwork = true, bool showTrackNumbers = true, bool hideArtworkIfEmpty = false)
			: base(sourceHandler, routeSegment, mediaEndpointId, title, hideHeader, tagId, showTrackArtwork, showTrackNumbers, hideArtworkIfEmpty)
		{
			ContentType = contentType;
		}
	}
}
