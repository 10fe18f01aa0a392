/*
 * Wraps one IMediaPreset as a row on the radio presets page. Title, artwork URI and bitrate are
 * converted once in the constructor. Playing is read from the underlying preset on every access.
 * Both commands forward to the page's shared typed commands with this wrapper as the argument.
 * Equality is delegated to the injected comparer, the same one the page uses when diffing its
 * list.
 */
using System.Collections.Generic;
using CyreTro.Os.App;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using bravarex.Core.ValueConverters.MediaMetadata;
using MvvmCross.ViewModels;

namespace bravarex.Core.Browse.RadioPresets.ViewModels
{
    public class RadioPreset : IRadioPreset
    {
        public RadioPreset(IMediaPreset mediaPreset,
                           ITagManager tagManager,
                           IEqualityComparer<IRadioPreset> radioPresetComparer,
                           IMvxCommand<IRadioPreset> commandPinPreset,
                           IMvxCommand<IRadioPreset> commandPlay)
        {
            this.radioPresetComparer = radioPresetComparer;

            MediaPreset = mediaPreset;

            // These three values are fixed at construction. A later change to the preset's
            // metadata shows only when a new wrapper is built.
            Title = MediaMetadataTitleValueConverter.Convert(mediaPreset, tagManager);
            ArtworkUri = MediaMetadataArtworkValueConverter.Convert(mediaPreset, EDesiredArtworkQuality.Default, false, tagManager);
            Bitrate = MediaMetadataBitrateValueConverter.Convert(mediaPreset, tagManager);

            // Both Execute and CanExecute pass this instance, so the shared command knows which
            // row's preset to act on.
            CommandPlay = new MvxCommand(
                () => { commandPlay.Execute(this); },
                () => { return commandPlay.CanExecute(this); }
            );

            CommandPinPreset = new MvxCommand(
                () => { commandPinPreset.Execute(this); },
                () => { return commandPinPreset.CanExecute(this); }
            );
        }

        public string Title { get; }
        public string ArtworkUri { get; }
        public string Bitrate { get; }
        public bool Playing => MediaPreset.Playing;

        public IMediaPreset MediaPreset { get; }

        public IMvxCommand CommandPlay { get; }
        public IMvxCommand CommandPinPreset { get; }

        #region IEquatable

        public bool Equals(IRadioPreset other)
        {
            return radioPresetComparer.Equals(this, other);
        }

        #endregion IEquatable

        private readonly IEqualityComparer<IRadioPreset> radioPresetComparer;
    }
}
