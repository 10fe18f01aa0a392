/*
 * Turns a sender's metadata into a playable media preset. MediaPresetSender keeps the index and
 * the selected, buffering and playing flags it is given. It plays by passing its sender metadata
 * to the receiver proxy, and builds identifiers whose Id is the sender's Uri.
 */
using System;
using System.Threading.Tasks;


namespace CyreTro.Os.App
{
    internal class MediaPresetSenderIdentifier : IMediaPresetIdentifier
    {
        public MediaPresetSenderIdentifier(ISenderMetadata aMetadata)
        {
            // The identifier is only the sender's Uri, so presets built from senders that share a
            // Uri get identifiers with equal Id strings.
            Id = aMetadata.Uri;
        }

        public string Id { get; private set; }
    }

    internal class MediaPresetSender : MediaPreset
    {
        private readonly ISenderMetadata iSenderMetadata;
        private readonly IProxyReceiver iProxy;

        public MediaPresetSender(uint aIndex, IMediaMetadata aMetadata, ISenderMetadata aSenderMetadata, bool aSelected,
                                 bool aBuffering, bool aPlaying, IProxyReceiver aProxy)
            : base(aMetadata)
        {
            iSenderMetadata = aSenderMetadata;
            iProxy = aProxy;

            Index = aIndex;
            Selected = aSelected;
            Buffering = aBuffering;
            Playing = aPlaying;
        }

        public override Task Play()
        {
            // Returns the proxy's task without awaiting it, so any failure reaches whoever awaits
            // Play.
            return iProxy.Play(iSenderMetadata);
        }

        public override IMediaPresetIdentifier CreateIdentifier()
        {
            return new MediaPresetSenderIdentifier(iSenderMetadata);
        }
    }
}
