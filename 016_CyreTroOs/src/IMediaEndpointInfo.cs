/*
 * Exposes read-only text describing a media endpoint's manufacturer and model, each with a name,
 * info, URL and artwork string.
 */
using System;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    public interface IMediaEndpointInfo
    {
        String ManufacturerName { get; }
        String ManufacturerInfo { get; }
        String ManufacturerUrl { get; }
        String ManufacturerArtwork { get; }
        String ModelName { get; }
        String ModelInfo { get; }
        String ModelUrl { get; }
        String ModelArtwork { get; }
    }
}
