/*
 * Holds a starting index together with the items read from that position, both fixed at
 * construction.
 */
using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
	public class Fragment<T> : IFragment<T>
	{

		public Fragment(uint aIndex, IEnumerable<T> aData)
		{
			Index = aIndex;
			Data = aData;
		}

		public uint Index { get; }

		public IEnumerable<T> Data { get; }
	}
}
