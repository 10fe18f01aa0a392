/*
 * Keeps the Browse page's endpoint cells in four fixed groups laid out back to back in one flat
 * list. EndpointGroup records each group's slice of that list, and the change event args report
 * every insert or removal both as a flat-list index and as a UI index that counts group headers.
 * ConfiguredGroupedEndpointCollection follows the store's list of configured endpoint ids across
 * all four groups. AdjustConfiguredEndpointCollection fills groups 0 to 2 once when it is built
 * and tracks Music endpoints from the endpoint cache in group 3. Both collections handle store
 * changes inside the change dispatcher, where the list is modified.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Redux;
using meldaTo;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;
using System.Collections;
using System.Reactive.Linq;

namespace bravarex.Core.Browse;

/// <summary>
/// StartIndex is the position of the group's first entry in the flat list, and EntryCount is the
/// length of its slice. The collection shifts StartIndex by one whenever an earlier group gains or
/// loses an entry.
/// </summary>
public class EndpointGroup
{
	public EndpointGroup(EEndpointGroupType groupType, int groupIndex)
	{
		this.GroupType = groupType;
		this.GroupIndex = groupIndex;
	}

	public EEndpointGroupType GroupType { get; }
	public int GroupIndex { get; }
	public int StartIndex { get; private set; }
	public int EntryCount { get; private set; }

	/// <summary>
	/// Returns true only when the group goes from 0 to 1 entries. The collection uses this to emit
	/// GroupAdded before ItemAdded.
	/// </summary>
	public bool ItemAdded()
	{
		var wasEmpty = this.EntryCount == 0;
		this.EntryCount++;

		return wasEmpty;
	}

	/// <summary>
	/// Returns true only when the count drops from 1 to 0. The collection then emits GroupRemoved
	/// after ItemRemoved.
	/// </summary>
	public bool ItemRemoved()
	{
		var isNowEmpty = this.EntryCount == 1;
		this.EntryCount--;

		return isNowEmpty;
	}

	public void SetStartIndex(int startIndex)
	{
		this.StartIndex = startIndex;
	}
}

public class GroupedEndpointCollectionChangedEventArgs
{
	public enum Action
	{
		ItemAdded,
		ItemRemoved,
		GroupAdded,
		GroupRemoved
	}

	/// <summary>
	/// Group events pass -1 for both list indices. The UI index counts one header for each
	/// preceding group and one for the target group. For example, if groups 0 and 1 hold 1 and 3
	/// entries, adding at position 0 of group 2 gives 0+1+(1+1)+(1+3)=7. If that group was empty,
	/// GroupAdded is reported at 7 and the item at 8.
	/// </summary>
	public GroupedEndpointCollectionChangedEventArgs(GroupedEndpointCollectionChangedEventArgs.Action action, int groupIndex, int viewModelIndex, int changeIndexWithinGroup, int uiChangeIndexIncludingHeaders)
	{
		this.Type = action;
		this.GroupIndex = groupIndex;
		this.ViewModelIndex = viewModelIndex;
		this.ChangeIndexWithinGroup = changeIndexWithinGroup;
		this.UIChangeIndexIncludingHeaders = uiChangeIndexIncludingHeaders;
	}

	public Action Type { get; }
	public int GroupIndex { get; }
	public int ViewModelIndex { get; }
	public int ChangeIndexWithinGroup { get; }
	public int UIChangeIndexIncludingHeaders { get; }
}

internal class ConfiguredGroupedEndpointCollection : GroupedEndpointCollectionBase
{
	private readonly ILog log;
	private readonly IStore<AppState> store;
	private readonly IDisposable configuredSubscription;
	private readonly MediaEndpointCellViewModelFactory viewModelFactory;

	public ConfiguredGroupedEndpointCollection(Action<Action> changeDispatcher, IStore<AppState> store, ILog log, MediaEndpointCellViewModelFactory cellViewModelFactory)
	: base(changeDispatcher)
	{
		this.log = log;
		this.store = store;
		this.viewModelFactory = cellViewModelFactory;

		// Subscribe to store for configured endpoints changes. Each change is handled inside the
		// dispatcher, where the list changes, so it reads the entries that earlier changes added.
		this.configuredSubscription = this.store.Select(state => state.Browse.ConfiguredMediaEndpoints)
			.DistinctUntilChanged()
			.Subscribe(endpoints => this.changeDispatcher(() => this.OnConfiguredEndpointsChanged(endpoints)));
	}

	/// <summary>
	/// Removals run before the group insertions so that entry counts are current when each group
	/// compares them. Any exception is logged and the update is dropped.
	/// </summary>
	private void OnConfiguredEndpointsChanged(IEnumerable<string> configuredMediaEndpoints)
	{
		try
		{
			this.ProcessRemovals(configuredMediaEndpoints);
			this.ProcessGroupInsertions(0, ConfiguredGroupedEndpointCollection.kLinnGroup, configuredMediaEndpoints);
			this.ProcessGroupInsertions(1, Constants.InternetRadioServices, configuredMediaEndpoints);
			this.ProcessGroupInsertions(2, Constants.MusicStreamingServices, configuredMediaEndpoints);

			// Group 3 lists Music endpoints from the cache, ordered by name with case ignored. The
			// order only affects the order of additions, because the base class places each entry
			// by title.
			var playerEndpoints = this.store.GetState().Browse.MediaEndpointCache.Values.Where(state => state.Type == EMediaEndpointType.Music)
				.OrderBy(state => state.Name, StringComparer.InvariantCultureIgnoreCase)
				.Select(state => state.MediaEndpointId).ToArray();
			this.ProcessGroupInsertions(3, playerEndpoints, configuredMediaEndpoints);
		}
		catch (Exception ex)
		{
			this.log.With(nameof(ConfiguredGroupedEndpointCollection), nameof(this.OnConfiguredEndpointsChanged)).Write("Failed to process the store subscription.", ex);
		}
	}

	/// <summary>
	/// Acts only when the group shows fewer entries than the configured ids it expects. It then
	/// adds each expected and configured id that has no cell anywhere in the list. For example,
	/// with configured {a,b}, expected [a,b,c] and 1 entry shown, the target is 2 and only the
	/// missing one of a or b is added.
	/// </summary>
	private void ProcessGroupInsertions(int groupIndex, IEnumerable<string> expectedEndpoints, IEnumerable<string> configuredMediaEndpoints)
	{
		var group = this.Groups[groupIndex];
		var currentEntries = group.EntryCount;
		var expectedDisplayedCount = configuredMediaEndpoints.Intersect(expectedEndpoints).Count();
		if (currentEntries < expectedDisplayedCount)
		{
			var expectedDisplayedSoFar = 0;
			foreach (var endpointId in expectedEndpoints)
			{
				if (configuredMediaEndpoints.Contains(endpointId))
				{
					if (!this.ViewModels.Any(x => x.EndpointId == endpointId))
					{
						var viewModel = this.viewModelFactory.CreateViewModelFor(endpointId);
						this.AddItemToGroup(group.GroupIndex, viewModel);
					}
					expectedDisplayedSoFar++;
				}
			}
		}
	}

	/// <summary>
	/// Walks each group by position. After a removal the next entry moves into the same slot, so
	/// the counter only advances past entries that are kept.
	/// </summary>
	private void ProcessRemovals(IEnumerable<string> configuredMediaEndpoints)
	{
		// Check for removals
		foreach (var group in this.Groups)
		{
			var entriesProcessed = 0;
			while (entriesProcessed < group.EntryCount && entriesProcessed < this.ViewModels.Count)
			{
				var viewModelIndex = group.StartIndex + entriesProcessed;
				var viewModel = this.ViewModels[viewModelIndex];
				if (!configuredMediaEndpoints.Contains(viewModel.EndpointId))
				{
					this.RemoveItemFromGroup(group.GroupIndex, viewModel);
					((IDisposable)viewModel).Dispose();
				}
				else
				{
					entriesProcessed++;
				}
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.configuredSubscription.Dispose();
		}
	}

	/// <summary>
	/// Group 0 holds only the cloud playlists endpoint.
	/// </summary>
	private static readonly string[] kLinnGroup = [global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId];
}

/// <summary>
/// Collection that emits the defined groups to display on the browse page based on
/// the media endpoints currently configured in the media endpoint cache.
/// </summary>
internal class AdjustConfiguredEndpointCollection : GroupedEndpointCollectionBase
{
	private readonly ILog log;
	private readonly IStore<AppState> store;
	private readonly IDisposable endpointSubscription;
	private readonly MediaEndpointCellViewModelFactory viewModelFactory;

	public AdjustConfiguredEndpointCollection(Action<Action> changeDispatcher, IStore<AppState> store, ILog log, MediaEndpointCellViewModelFactory cellViewModelFactory)
	: base(changeDispatcher)
	{
		this.log = log;
		this.store = store;
		this.viewModelFactory = cellViewModelFactory;

		// Groups 0 to 2 get their cells once, before the store subscription starts, so later cache
		// updates only touch group 3.
		this.AddItemToGroup(0, cellViewModelFactory.CreateViewModelFor(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId));

		var radioViewModels = cellViewModelFactory.CreateViewModelForList(Constants.InternetRadioServices);
		for (var idx = 0; idx < radioViewModels.Count; idx++)
		{
			this.AddItemToGroup(1, radioViewModels[idx]);
		}

		var streamingServiceViewModels = cellViewModelFactory.CreateViewModelForList(Constants.MusicStreamingServices);
		for (var idx = 0; idx < streamingServiceViewModels.Count; idx++)
		{
			this.AddItemToGroup(2, streamingServiceViewModels[idx]);
		}

		// Subscribe to the store for a change in the media endpoint cache
		this.endpointSubscription = this.store.Select(state => state.Browse.MediaEndpointCache)
			.DistinctUntilChanged()
			.Subscribe(endpointCache => this.changeDispatcher(() => this.OnEndpointCacheChanged(endpointCache)));
	}

	private void OnEndpointCacheChanged(IDictionary<string, MediaEndpointState> endpointCache)
	{
		try
		{
			// Group 3 is the only group this collection updates after construction.
			var playerGroup = this.Groups[3];

			var playerIds = endpointCache.Values.Where( x => x.Type == EMediaEndpointType.Music).Select(x => x.MediaEndpointId).ToArray();
			var existingPlayerIds = new string[playerGroup.EntryCount];

			var idx = 0;
			for (var entry = playerGroup.StartIndex; entry < playerGroup.StartIndex + playerGroup.EntryCount; entry++)
			{
				existingPlayerIds[idx++] = this.ViewModels[entry].EndpointId;
			}

			// When the number of Music endpoints matches the number of cells, the group is left
			// unchanged.
			if (playerIds.Length == existingPlayerIds.Length)
			{
				return;
			}

			// Check for removals
			var entriesProcessed = playerGroup.StartIndex;
			// Uses absolute list indices. A removed entry shifts the next one into the same index,
			// and the group's EntryCount shrinks with it.
			while (entriesProcessed < playerGroup.StartIndex + playerGroup.EntryCount)
			{
				var viewModel = this.ViewModels[entriesProcessed];
				if (!playerIds.Contains(viewModel.EndpointId))
				{
					this.RemoveItemFromGroup(3, viewModel);
					((IDisposable)viewModel)?.Dispose();
				}
				else
				{
					entriesProcessed++;
				}
			}

			// Adds cells for ids not shown before this update. Their position within the group
			// comes from the title ordering in the base class.
			foreach (var playerId in playerIds)
			{
				if (!existingPlayerIds.Contains(playerId))
				{
					var viewModel = this.viewModelFactory.CreateViewModelFor(playerId);
					this.AddItemToGroup(3, viewModel);
				}
			}
		}
		catch (Exception ex)
		{
			this.log.With(nameof(AdjustConfiguredEndpointCollection), nameof(this.OnEndpointCacheChanged)).Write("Failed to process store subscription", ex);
		}
	}

	/// <summary>
	/// Stops the cache subscription, then lets the base dispose the change subject and any
	/// disposable cells.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.endpointSubscription.Dispose();
		}
		base.Dispose(disposing);
	}
}
