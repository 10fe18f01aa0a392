/*
 * Defines the actions that change cloud device associations. Each is an immutable payload keyed by
 * an association Id. AccountReducer matches them by type to add, remove or rebuild entries in
 * AccountState.CloudAssociations. AccountMiddleware also intercepts CloudAssociationAssociate and
 * CloudAssociationDisassociate to start the matching manager call before passing them on.
 */
using CyreTro.Os.JalleNex.DeviceAssociation;
using Redux;

namespace bravarex.Core.Account.Store
{
	/// <summary>
	/// Carries every field for a new association. The reducer creates the entry as not in progress,
	/// with no error and an empty room. Reusing an Id already in the dictionary makes the reducer's
	/// Dictionary.Add throw.
	/// </summary>
	internal class CloudAssociationAdd : IAction
	{
		public CloudAssociationAdd(string id, string name, string imageUrl, ECloudAssociationState deviceState)
		{
			Id = id;
			Name = name;
			ImageUrl = imageUrl;
			DeviceState = deviceState;
		}

		public string Id { get; }

		public string Name { get; }

		public string ImageUrl { get; }

		public ECloudAssociationState DeviceState { get; }
	}

	internal class CloudAssociationRemove : IAction
	{
		public CloudAssociationRemove(string id)
		{
			Id = id;
		}

		public string Id { get; }
	}

	internal class CloudAssociationUpdateDeviceState : IAction
	{
		public CloudAssociationUpdateDeviceState(string id, ECloudAssociationState deviceState)
		{
			Id = id;
			DeviceState = deviceState;
		}

		public string Id { get; }
		
		public ECloudAssociationState DeviceState { get; }
	}

	internal class CloudAssociationUpdateRoom : IAction
	{
		public CloudAssociationUpdateRoom(string id, string room)
		{
			Id = id;
			Room = room;
		}

		public string Id { get; }
		
		public string Room { get; }
	}

	internal class CloudAssociationAssociate : IAction
	{
		public CloudAssociationAssociate(string id)
		{
			Id = id;
		}

		public string Id { get; }
	}

	internal class CloudAssociationDisassociate : IAction
	{
		/// <summary>
		/// RequestFromDeviceOwner is handed unchanged to
		/// ICloudAssociationsManager.DisassociateDevice together with the Id.
		/// </summary>
		public CloudAssociationDisassociate(string id, bool requestFromDeviceOwner)
		{
			Id = id;
			RequestFromDeviceOwner = requestFromDeviceOwner;
		}

		public string Id { get; }
		
		public bool RequestFromDeviceOwner { get; }
	}

	/// <summary>
	/// SetInProgress and ResetInProgress bracket one operation. Set marks the entry in progress and
	/// clears HadError. Reset clears InProgress and stores the HadError carried by this action.
	/// </summary>
	internal class CloudAssociationSetInProgress : IAction
	{
		public CloudAssociationSetInProgress(string id)
		{
			Id = id;
		}

		public string Id { get; }
	}

	internal class CloudAssociationResetInProgress : IAction
	{
		public CloudAssociationResetInProgress(string id, bool hadError)
		{
			Id = id;
			HadError = hadError;
		}

		public string Id { get; }

		public bool HadError { get; }
	}
}
