/*
 * Read-only album extra listed in IAlbum.Goodies: ids, name, description and two URLs.
 */
namespace CyreTro.Qobuz
{
	public interface IGoody
	{
		long Id { get; }
		long FileFormatId { get; }
		string Name { get; }
		string Description { get; }
		string Url { get; }
		string OriginalUrl { get; }
	}
}
