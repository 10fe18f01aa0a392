/*
 * Control surface for one room: identity and image strings, a Udn dictionary of discovery states,
 * lifecycle calls, and transport, volume and queue operations. Init, OnRoomSelected and
 * OnRoomDeselected are separate from construction, and the room is IDisposable. The master volume
 * calls take no room id, while SetMute, SetVolume, VolumeInc and VolumeDec each take a roomId
 * argument.
 */
using bravarex.Core.Common;
using bravarex.Core.House.Store;
using Linn.Ticketing.Interfaces;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace bravarex.Core.House
{
    public interface IRoom : IDisposable
    {
        string Id { get; }

        string Name { get; }

        string ModelName { get; }

        string Location { get; }

        string ProductImage { get; }

        string ProductHiresImage { get; }

        /// <summary>
        /// Udn is a mutable Dictionary keyed by string, so each key holds exactly one
        /// ERoomDiscoveryState.
        /// </summary>
        Dictionary<string, ERoomDiscoveryState> Udn { get; }
        
        void Init();

        void OnRoomSelected();

        void OnRoomDeselected();

        void RefreshAvailability();

        void SetStandby(bool value);

        void SetMasterMute(bool mute);

        void SetMasterVolume(uint volume);

        void MasterVolumeInc();

        void MasterVolumeDec();

        void SetMute(string roomId, bool mute);

        void SetVolume(string roomId, uint volume);

        void Seek(uint seconds);

        void VolumeInc(string roomId);

        void VolumeDec(string roomId);

        /// <summary>
        /// Play has two overloads, one taking an id and one taking none.
        /// </summary>
        void Play(string id);

        void Play();

        void Stop();

        void Pause();

        void Next();

        void Previous();

        /// <summary>
        /// The four queue calls share a target source and a sequence of datums; PlayFromHere also
        /// takes the datum to start from.
        /// </summary>
        void PlayNow(ETargetSource source, IEnumerable<IMediaDatum> datums);

        void PlayNext(ETargetSource source, IEnumerable<IMediaDatum> datums);

        void PlayLater(ETargetSource source, IEnumerable<IMediaDatum> datums);

        void PlayFromHere(ETargetSource source, IEnumerable<IMediaDatum> datums, IMediaDatum datumToPlayFrom);

        void AttachDsLog(ITicketSubmission result, string endpoint);
    }
}
