/*
 * Read-only record label data: ids, name, slug and album count.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IRecordLabel
	{
		string Id { get; }
		string Name { get; }
		string Slug { get; }
		string SupplierId { get; }
		long AlbumsCount { get; }
	}
}
