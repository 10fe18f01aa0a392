/*
 * Declares how cloud device associations are managed: local devices are added or removed, and
 * devices are associated or disassociated by id.
 */
using bravarex.Core.Account.Watchers;
using CyreTro.Os.JalleNex.DeviceAssociation;
using System.Threading.Tasks;

namespace bravarex.Core.Account
{
    public interface ICloudAssociationsManager
    {
        void AddCloudAssociation(IAssociatedLocalDevice newAssociation);
        void RemoveCloudAssociations(IAssociatedLocalDevice removedAssociation);

        Task AssociateDevice(string id);

        Task DisassociateDevice(string id, bool requestFromDeviceOwner);

        /// <summary>
        /// Write-only. Callers inject the refresh hook here, and the manager cannot expose it back.
        /// </summary>
        IRefreshCloudAssociations Refresh { set; }
    }
}
