/*
 * Read-only summary of an article offer: id, URL, price with its currency, type, label and
 * description.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IArticleOverview
	{
		long Id { get; }
		string Url { get; }
		double Price { get; }
		string Currency { get; }
		string Type { get; }
		string Label { get; }
		string Description { get; }
	}
}
