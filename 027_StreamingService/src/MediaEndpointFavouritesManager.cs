/*
 * Tracks media endpoints by Id and sends favourite queries and changes to whichever registered
 * endpoint implementing IMediaEndpointFavourites accepts a given datum. Register and UnRegister
 * update two dictionaries under one lock and subscribe or unsubscribe from each favourites
 * endpoint's change event, then raise EventFavouritesChanged once the lock is released. Overloads
 * taking metadata first turn it into a datum, then use the same lookup. Every endpoint must be
 * unregistered before Dispose, which checks that both dictionaries are empty.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService
{
    public class MediaEndpointFavouritesManager : IMediaEndpointFavouritesManager, IDisposable
    {
        /// <summary>
        /// Keyed by the same Id as iRegisteredEndpoints but holding only the endpoints that also
        /// implement IMediaEndpointFavourites; favourite lookups scan its values.
        /// </summary>
        private readonly IDictionary<string, IMediaEndpointFavourites> iRegisteredFavourites;
        private readonly IDictionary<string, IProxyMediaEndpoint> iRegisteredEndpoints;

        /// <summary>
        /// Guards both dictionaries; a C# lock is reentrant, so the methods below can call each
        /// other while holding it.
        /// </summary>
        private readonly object lockObject;

        /// <summary>
        /// Raised with the endpoint as sender when a registered endpoint reports its own change,
        /// and with this manager as sender after a favourites endpoint is registered or
        /// unregistered.
        /// </summary>
        public event EventHandler EventFavouritesChanged;

        public MediaEndpointFavouritesManager()
        {
            iRegisteredFavourites = new Dictionary<string, IMediaEndpointFavourites>();
            iRegisteredEndpoints = new Dictionary<string, IProxyMediaEndpoint>();

            lockObject = new object();
        }

        public void Dispose()
        {
            lock (lockObject)
            {
                Do.Assert(iRegisteredFavourites.Count == 0);
                Do.Assert(iRegisteredEndpoints.Count == 0);
            }
        }

        public bool IsRegistered(IProxyMediaEndpoint aEndpoint)
        {
            lock (lockObject)
            {
                return iRegisteredEndpoints.ContainsKey(aEndpoint.Id);
            }
        }

        public void Register(IProxyMediaEndpoint aEndpoint)
        {
            bool notify = false;

            lock (lockObject)
            {
                // If an endpoint with the same Id is already registered, Dictionary.Add throws
                // ArgumentException and nothing is stored.
                iRegisteredEndpoints.Add(aEndpoint.Id, aEndpoint);

                if (aEndpoint is IMediaEndpointFavourites)
                {
                    iRegisteredFavourites.Add(aEndpoint.Id, aEndpoint as IMediaEndpointFavourites);
                    (aEndpoint as IMediaEndpointFavourites).EventFavouritesChanged += OnFavouritesChanged;

                    notify = true;
                }
            }

            // The event is raised after the lock is released, so subscriber code never runs while
            // the lock is held.
            if (notify)
            {
                OnFavouritesChanged(this, EventArgs.Empty);
            }  
        }

        public void UnRegister(IProxyMediaEndpoint aEndpoint)
        {
            bool notify = false;

            lock (lockObject)
            {
                Do.Assert(IsRegistered(aEndpoint));
                iRegisteredEndpoints.Remove(aEndpoint.Id);

                // Only the removal of a favourites endpoint triggers a notification; removing a
                // plain endpoint raises nothing.
                if (iRegisteredFavourites.ContainsKey(aEndpoint.Id))
                {
                    iRegisteredFavourites[aEndpoint.Id].EventFavouritesChanged -= OnFavouritesChanged;
                    iRegisteredFavourites.Remove(aEndpoint.Id);

                    notify = true;
                }
            }

            if (notify)
            {
                OnFavouritesChanged(this, EventArgs.Empty);
            }
        }

        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            lock (lockObject)
            {
                // A null datum returns false without asking any endpoint.
                return aMediaDatum != null && GetFavourites(aMediaDatum) != null;
            }
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            lock (lockObject)
            {
                IMediaEndpointFavourites favourites = GetFavourites(aMediaDatum);
                if (favourites != null)
                {
                    return favourites.IsFavourited(aMediaDatum);
                }
            }

            // Also reached when no registered endpoint accepts the datum.
            return false;
        }

        public void SetFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            lock (lockObject)
            {
                IMediaEndpointFavourites favourites = GetFavourites(aMediaDatum);
                // Callers should check CanFavourite first; aState and aCallback are passed on
                // unchanged.
                Do.Assert(favourites != null);
                favourites.ToggleFavourited(aMediaDatum, aState, aCallback);
            }
        }

        public bool CanFavourite(IMediaMetadata aMediaMetadata)
        {
            return CanFavourite(CreateMediaDatum(aMediaMetadata));
        }

        public bool IsFavourited(IMediaMetadata aMediaMetadata)
        {
            return IsFavourited(CreateMediaDatum(aMediaMetadata));
        }

        public void SetFavourited(IMediaMetadata aMediaMetadata, bool aState, Action aCallback)
        {
            SetFavourited(CreateMediaDatum(aMediaMetadata), aState, aCallback);
        }

        /// <summary>
        /// Returns the first endpoint whose CanFavourite accepts the datum, or null if none does.
        /// Dictionary enumeration order is not guaranteed, so when two endpoints accept the same
        /// datum, this code does not define which one wins.
        /// </summary>
        private IMediaEndpointFavourites GetFavourites(IMediaDatum aMediaDatum)
        {
            lock (lockObject)
            {
                foreach (IMediaEndpointFavourites favourites in iRegisteredFavourites.Values)
                {
                    if (favourites.CanFavourite(aMediaDatum))
                    {
                        return favourites;
                    }
                }

                return null;
            }
        }

        private void OnFavouritesChanged(object aSender, EventArgs aArgs)
        {
            // Copying the delegate to a local means an unsubscribe on another thread between the
            // null check and the call cannot leave a null to invoke.
            EventHandler handler = EventFavouritesChanged;
            if (handler != null)
            {
                handler(aSender, aArgs);
            }
        }

		#region Helpers

		/// <summary>
		/// Returns the argument itself when it already implements IMediaDatum. Otherwise it wraps
		/// the metadata in a new MediaDatum with an empty string and an empty tag array.
		/// </summary>
		internal static IMediaDatum CreateMediaDatum(IMediaMetadata aMediaMetdata)
		{
            IMediaDatum mediaDatum = aMediaMetdata as IMediaDatum;

            if (mediaDatum == null)
            {
                return new MediaDatum(aMediaMetdata, string.Empty, Array.Empty<ITag>());
            }

            return mediaDatum;
		}

		#endregion
	}
}
