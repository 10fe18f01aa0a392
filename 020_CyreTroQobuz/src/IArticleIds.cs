/*
 * Read-only article IDs: three named long values plus the full string-keyed dictionary.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IArticleIds
	{
		long Lls { get; }
		long Smr { get; }
		long Sm2 { get; }

		IDictionary<string, long> ArticleIdsDictionary { get; }
	}
}
