/*
 * Read-only views of the directory's replies that the client hands out. IResponse, IRadioRoot and
 * IProgramRoot expose the concrete lists the client deserializes, while IBody, IChild, IRadio,
 * IProgram, ISchedule, ITopic and IFolder are what callers see of each entry. IExactResponse<T>
 * has the shape of replies whose Body holds one kind of item, such as schedules, topics or
 * folders. IFolderProvider covers the user's preset folders: a watchable list of them, Update, and
 * AddTo for filing a datum into one.
 */
using System;
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn
{
    // The directory's model interfaces, extracted from the classes that implement them.
    public interface IHead
    {
        string Title { get; }
        int Status { get; }
    }

    public interface IBody
    {
        string Text { get; }
        string Id { get; }
        string Link { get; }
        string Key { get; }
        string CurrentTrack { get; }
        string Image { get; }
        string Playing { get; }
        bool isPreset { get; }
    }

    public interface IChild
    {
        string Text { get; }
        string Link { get; }
        string Id { get; }
        string CurrentTrack { get; }
        string Image { get; }
        string Playing { get; }
        bool isPreset { get; }
    }

    public interface IResponse
    {
        /// <summary>
        /// Typed with the concrete Body so the client can call Deserialize, IsValid and
        /// IsInvalidSearchResult on each section before handing it out as IBody.
        /// </summary>
        List<Body> Body { get; }
    }

    public interface IExactResponse<T>
    {
        List<T> Body { get; }
    }

    public interface IRadio
    {
        string Text { get; }
        string Slogan { get; }
        string Frequency { get; }
        string Band { get; }
        string Location { get; }
        string TuneInURL { get; }
        string CurrentTrack { get; }
        string CurrentTrackArtist { get; }
        bool isPreset { get; }
    }

    public interface IRadioRoot
    {
        List<Radio> Body { get; }
    }

    public interface IProgram
    {
        string Hosts { get; }
        string Description { get; }
        string Duration { get; }
        bool isPreset { get; }
    }

    public interface IProgramRoot
    {
        List<Program> Body { get; }
    }

    public interface ISchedule
    {
        string Id { get; }
        string Title { get; }
        string Image { get; }
        DateTime StartUTC { get; }
        int Duration { get; }
        /// <summary>
        /// Renders one entry as text; the endpoint joins these results with no separator between
        /// them.
        /// </summary>
        string Convert();
    }

    public interface ITopic
    {
        string Id { get; }
        string Title { get; }
        string Link { get; }
        string Image { get; }
        int Duration { get; }
        string SubText { get; }
    }

    public interface IFolder
    {
        string Name { get; }
        string Id { get; }
    }

    public interface IFolderProvider
    {
        IWatchable<IEnumerable<IFolder>> WatchableFolders { get; }
        void Update();
        void AddTo(string aFolderId, IMediaDatum aMediaDatum);
    }
}
