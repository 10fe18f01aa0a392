/*
 * Builds a fixed four-section root for a library-type Selbelia server endpoint: albums, artists,
 * genres and composers, the last shown under the "Classical" title. It matches the iTunes root
 * except for two things. It has no playlist, track, audiobook or podcast tabs, and it resolves
 * content types for the Library subtype.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Browse.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.SelbeliaServer.ViewModels
{
    public class LegacySelbeliaServerLibraryRootViewModel : EndpointRootSectionedViewModel, IEndpointRootViewModel
    { 
        private readonly ITagManager tagManager = new TagManager();

        /// <summary>
        /// Invokes the callback synchronously and exactly once, with the four sections in display
        /// order.
        /// </summary>
        public override void GetSections(Action<IReadOnlyList<ISectionViewModel>> resultCallback)
        {
            var result = new List<ISectionViewModel>();
            result.Add(CreateSectionViewModel("Tab.Albums", this.tagManager.Audio.Album.Id));
            result.Add(CreateSectionViewModel("Tab.Artist", this.tagManager.Audio.Artist.Id));
            result.Add(CreateSectionViewModel("Tab.Genre", this.tagManager.Audio.Genre.Id));
            result.Add(CreateSectionViewModel("Tab.Classical", this.tagManager.Audio.Composer.Id));
            resultCallback.Invoke(result);
        }

        private ISectionViewModel CreateSectionViewModel(string localisationKey, uint tagId)
        {
            // The title is looked up through the text provider by localisation key, and the tag id
            // drives the content type lookup for the Library subtype.
            RootSectionViewModelParams viewModelParams = new RootSectionViewModelParams(SourceHandler,
                                                                                        string.Empty,
                                                                                        this.MediaEndpointId,
                                                                                        this.textProvider.Text(localisationKey, "Section Title"),
                                                                                        false,
                                                                                        tagId,
                                                                                        SectionContentTypeLookup.GetContentTypeForTag(EMediaEndpointSubType.Library, tagId, false),
                                                                                        true,
                                                                                        false,
                                                                                        false);

            var viewModel = new RootSectionViewModel();
            viewModel.Prepare(viewModelParams);
            return viewModel;
        }
    }
}
