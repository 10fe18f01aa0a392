/*
 * Identity and classification of a media endpoint: id, display name, artwork, and type and
 * subtype.
 */
using System;

namespace bravarex.Core.Browse
{
    public interface IMediaEndpoint
	{
		string Id { get; }

		string Name { get; }

		string Artwork { get; }

		EMediaEndpointType Type { get; }

		EMediaEndpointSubType SubType { get; }
	}
}
