/*
 * Base client contract that exposes only whether the session is authenticated.
 */
namespace CyreTro.Qobuz
{
	public interface IQobuzClient
	{
		bool IsAuthenticated { get; }
	}
}
