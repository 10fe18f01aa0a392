/*
 * House-wide counterpart of IRoom. Where IRoom acts on itself, most of these operations take the
 * roomId explicitly as their first argument. The four queue calls take no room id at all, and the
 * interface adds grouping and house-wide standby.
 */
using System.Collections.Generic;
using bravarex.Core.Common;
using Linn.Ticketing.Interfaces;
using CyreTro.Os.App;

namespace bravarex.Core.House
{
    public interface IRoomsManager
    {
        /// <summary>
        /// SetStandby has two overloads, one with no room id and one with a roomId.
        /// </summary>
        void SetStandby(bool standby);

        void SetStandby(string roomId, bool standby);

        /// <summary>
        /// SetCurrentRoom takes both the new and the previous room id, so callers supply the old id
        /// themselves.
        /// </summary>
        void SetCurrentRoom(string newRoomId, string oldRoomId);

        void SetMasterMute(string roomId, bool mute);

        void SetMasterVolume(string roomId, uint volume);

        void MasterVolumeInc(string roomId);

        void MasterVolumeDec(string roomId);

        void SetMute(string roomId, bool mute);

        void SetVolume(string roomId, uint volume);
        
        void Seek(string roomId, uint seconds);

        void VolumeInc(string roomId);

        void VolumeDec(string roomId);

        /// <summary>
        /// AddToGroup names the room and the room to add; RemoveFromGroup takes only the one room
        /// id.
        /// </summary>
        void AddToGroup(string roomId, string addRoomId);

        void RemoveFromGroup(string roomId);

        /// <summary>
        /// Play has two overloads: one takes a source id along with the room, the other takes only
        /// the room.
        /// </summary>
        void Play(string roomId, string sourceId);

        void Play(string roomId);

        void Pause(string roomId);

        void Next(string roomId);

        void Previous(string roomId);

        void Stop(string roomId);

        void PlayNow(ETargetSource source, IEnumerable<IMediaDatum> datums);
        
        void PlayNext(ETargetSource source, IEnumerable<IMediaDatum> datums);
        
        void PlayLater(ETargetSource source, IEnumerable<IMediaDatum> datums);
        
        void PlayFromHere(ETargetSource source, IEnumerable<IMediaDatum> datums, IMediaDatum datumToPlayFrom);

        void AttachDsLog(ITicketSubmission result, string endpoint);

        void OnDeviceReported();
    }
}
