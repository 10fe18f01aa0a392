/*
 * Builds a fixed root for an iTunes-type Selbelia server endpoint, made of eight sections. They
 * are albums, artists, genres, composers (under the "Classical" tab title), playlists, tracks,
 * audiobooks and podcasts. Each section is a prepared RootSectionViewModel with a localised title,
 * a tag id, and a content type looked up for the Itunes subtype.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Browse.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.SelbeliaServer.ViewModels
{
    public class LegacySelbeliaServerItunesRootViewModel : EndpointRootSectionedViewModel, IEndpointRootViewModel
    { 
        /// <summary>
        /// Each instance creates its own TagManager, used only to read the audio tag ids for the
        /// sections.
        /// </summary>
        private readonly ITagManager tagManager = new TagManager();
        
        /// <summary>
        /// Builds the list and invokes the callback synchronously, exactly once, with the sections
        /// in tab order. The list order is the display order the callback receives.
        /// </summary>
        public override void GetSections(Action<IReadOnlyList<ISectionViewModel>> resultCallback)
        {
            var result = new List<ISectionViewModel>();

            result.Add(CreateSectionViewModel("Tab.Albums", this.tagManager.Audio.Album.Id));
            result.Add(CreateSectionViewModel("Tab.Artist", this.tagManager.Audio.Artist.Id));
            result.Add(CreateSectionViewModel("Tab.Genre", this.tagManager.Audio.Genre.Id));
            result.Add(CreateSectionViewModel("Tab.Classical", this.tagManager.Audio.Composer.Id));
            result.Add(CreateSectionViewModel("Tab.Playlists", this.tagManager.Audio.Playlist.Id));
            result.Add(CreateSectionViewModel("Tab.Tracks", this.tagManager.Audio.Tracks.Id));
            result.Add(CreateSectionViewModel("Tab.Audiobook", this.tagManager.Audio.Book.Id));
            result.Add(CreateSectionViewModel("Tab.Podcast", this.tagManager.Audio.Podcast.Id));
            resultCallback.Invoke(result);
        }

        private ISectionViewModel CreateSectionViewModel(string localisationKey, uint tagId)
        {
            // The content type is resolved per tag for the Itunes subtype, so the same tag id can
            // map differently from the library root.
            RootSectionViewModelParams viewModelParams = new RootSectionViewModelParams(SourceHandler,
                                                                                        string.Empty,
                                                                                        this.MediaEndpointId,
                                                                                        this.textProvider.Text(localisationKey, "Section Title"),
                                                                                        false,
                                                                                        tagId,
                                                                                        SectionContentTypeLookup.GetContentTypeForTag(EMediaEndpointSubType.Itunes, tagId, false),
                                                                                        true,
                                                                                        false,
                                                                                        false);

            var viewModel = new RootSectionViewModel();
            viewModel.Prepare(viewModelParams);
            return viewModel;
        }
    }
}
