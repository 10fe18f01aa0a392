/*
 * Implements ISnapshot by forwarding every Read, with all its arguments unchanged, to the delegate
 * given at construction. Total is stored as given and is not checked against what the delegate
 * delivers.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
	public class Snapshot<TSource, TDest> : ISnapshot<TDest>
	{
		private Action<uint, uint, CancellationToken, Action<IFragment<TDest>>, Action<Exception>, Action> iReadFunction;

		public Snapshot(uint aTotal, Action<uint, uint, CancellationToken, Action<IFragment<TDest>>, Action<Exception>, Action> aReadFunction)
		{
			Total = aTotal;
			iReadFunction = aReadFunction;
		}

		public uint Total { get; }

		public IEnumerable<uint> Alpha
		{
			get
			{
				return null;
			}
		}

		public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
		{
			iReadFunction(aIndex, aCount, aCancellationToken, aCallback, aErrorCallback, aModifiedCallback);
		}
	}
}
