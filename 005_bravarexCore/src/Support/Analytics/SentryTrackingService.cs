using System.Collections.Generic;

namespace bravarex.Core.Support.Analytics
{
	/// <summary>
	/// Sentry (http://sentry.io) is a self hosted crash reporting / error logging system. We utilise it as such (<see cref="SentryCrashReportingService"/> but it also supports the reporting of metadata, termed transactions. We use it for our own set of metrics, as a means to understand what end users are using our application for, and what they are using primarily, away from the crash reports.
	/// </summary>
	public class SentryTrackingService : ITrackingService
	{
		/// <summary>
		/// Used both as the transaction name and as the tag key, so each event is found by this tag
		/// with the event key as value.
		/// </summary>
		private const string trackingEventIdentifier = "UsageTrackingEvent";

		public const string kId = "sentry_tracking";
		public string Id => kId;

		/// <summary>
		/// Track the specified event (key) and it's associated data.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="data">Data.</param>
		public void Track(string key, IDictionary<string, string> data)
		{
			// Ok so, we should only really be using transactions to track performance related things, but we can fudge reporting of 
			// metrics by sending a transaction with the data as the tags.
			var transaction = new Sentry.SentryTransaction(trackingEventIdentifier, key);

			// Tagging with the key lets events be filtered by their key; the data entries go in as
			// extras, which are not indexed.
			transaction.SetTag(trackingEventIdentifier, key);

			// data must be non-null or this loop throws.
			foreach (var item in data)
			{
				transaction.SetExtra(item.Key, item.Value);
			}

			Sentry.SentrySdk.CaptureTransaction(transaction);
		}
	}
}
