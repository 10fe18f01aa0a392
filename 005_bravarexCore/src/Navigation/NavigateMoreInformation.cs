/*
 * Describes a "more" navigation of type Browse, List or Search. The constructor stores every
 * argument and then checks the ones that type needs, throwing ArgumentException when one is
 * missing. uint.MaxValue marks an unset tag id or search tab id. GetSourceId builds a cache id
 * from the fields that the type uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using bravarex.Core.Common.ViewModels.ContentSorting;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace bravarex.Core.Navigation;

public class NavigateMoreInformation
{
    /// <summary>
    /// With the defaults, a List request throws unless a tagId other than uint.MaxValue is passed;
    /// tagId 0 is accepted.
    /// </summary>
    public NavigateMoreInformation(ENavigateMoreType type, string mediaEndpointId, string? title, IMediaDatum? datum = null, uint tagId = uint.MaxValue, string? searchTerm = null, uint searchTabId = uint.MaxValue, EContentSortingOption contentSortingOption = EContentSortingOption.Default)
    {
        Type = type;
        MediaEndpointId = mediaEndpointId;
        Title = title;
        Datum = datum;
        TagId = tagId;
        ContentSortingOption = contentSortingOption;
        SearchTerm = searchTerm;
        SearchTabId = searchTabId;

        // This runs after assignment because the checks read the properties, not the parameters.
        EnsureArguments();
    }

    /// <summary>
    /// The uint.MaxValue sentinel is left out of JSON, in the same way as the other defaulted
    /// properties.
    /// </summary>
    [DefaultValue(uint.MaxValue)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public uint TagId { get; private set; }
    /// <summary>
    /// Title has no JSON attributes, so it is written even when it is null.
    /// </summary>
    public string? Title { get; private set; }

    [DefaultValue(null)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public IMediaDatum? Datum { get; private set; }

    [DefaultValue(null)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? SearchTerm { get; private set; }

    [DefaultValue(uint.MaxValue)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public uint SearchTabId { get; private set; }
    public ENavigateMoreType Type { get; private set; }

    [DefaultValue(EContentSortingOption.Default)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public EContentSortingOption ContentSortingOption { get; private set; }

    public string MediaEndpointId { get; private set; }

    /// <summary>
    /// A single TagManager is shared by all instances and used to turn TagId into a tag for the
    /// cache id.
    /// </summary>
    private static readonly ITagManager tagManager = new TagManager();

    /// <summary>
    /// Browse uses only the datum; List uses the endpoint and the tag; Search adds the search term.
    /// SearchTabId and ContentSortingOption do not feed into the id, and any other type gives an
    /// empty string.
    /// </summary>
    public string GetSourceId()
    {
        return Type switch
        {
            ENavigateMoreType.Browse => new Common.CacheIdFactory(Datum).GetId(),
            ENavigateMoreType.List => new Common.CacheIdFactory(MediaEndpointId, tagManager[TagId]).GetId(),
            ENavigateMoreType.Search => new Common.CacheIdFactory(MediaEndpointId, tagManager[TagId], SearchTerm)
                .GetId(),
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Title and ContentSortingOption are never checked, and types other than these three pass
    /// without any checks.
    /// </summary>
    private void EnsureArguments()
    {
        switch (Type)
        {
            case ENavigateMoreType.Browse:
                if (Datum == null)
                {
                    throw new ArgumentException($"With type: {Type} - {nameof(Datum)} can't be null");
                }

                break;

            case ENavigateMoreType.List:
                if (string.IsNullOrEmpty(MediaEndpointId))
                {
                    throw new ArgumentException(
                        $"With type: {Type} - {nameof(MediaEndpointId)} can't be null or empty");
                }

                // A tag id still equal to the uint.MaxValue sentinel counts as missing.
                if (TagId == uint.MaxValue)
                {
                    throw new ArgumentException($"With type: {Type} - Tag can't be null");
                }

                break;

            case ENavigateMoreType.Search:
                if (string.IsNullOrEmpty(MediaEndpointId))
                {
                    throw new ArgumentException(
                        $"With type: {Type} - {nameof(MediaEndpointId)} can't be null or empty");
                }

                if (TagId == uint.MaxValue)
                {
                    throw new ArgumentException($"With type: {Type} - Tag can't be null");
                }

                if (string.IsNullOrEmpty(SearchTerm))
                {
                    throw new ArgumentException($"With type: {Type} - {nameof(SearchTerm)} can't be null or empty");
                }

                // The search tab id is required only for Search requests and is checked against
                // the same sentinel.
                if (SearchTabId == uint.MaxValue)
                {
                    throw new ArgumentException($"With type: {Type} - {nameof(SearchTabId)} can't be null");
                }

                break;
        }
    }
}
