/*
 * Groups a list of concrete Contributor objects under one type string.
 */
using System.Collections.Generic;



namespace CyreTro.Tidal
{
    public interface IContributorEntry
    {
        string Type { get; set; }
        List<Contributor> Contributors { get; set; }
    }
}
