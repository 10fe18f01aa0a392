/*
 * Exposes an in-memory list as a snapshot of another item type, converting each item with the cast
 * function. Read calls the callback before returning and never uses the error or modified
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
	public class ListSnapshot<TSource, TDest> : ISnapshot<TDest>
	{
		private readonly IList<TSource> iList;
		private readonly Func<TSource, TDest> iCastFn;

		public ListSnapshot(IList<TSource> aList, Func<TSource, TDest> aCastFn)
		{
			iList = aList;
			iCastFn = aCastFn;
			var total = aList != null ? aList.Count : 0;
			Total = (uint)total;
		}

		public uint Total { get; }

		public string ETag { get; }

		public IEnumerable<uint> Alpha
		{
			get
			{
				return null;
			}
		}

		public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
		{
			// The conversion is deferred until the fragment's data is enumerated.
			aCallback(new Fragment<TDest>(aIndex, iList.Skip((int)aIndex).Take((int)aCount).Select(item => iCastFn(item))));
		}
	}
}
