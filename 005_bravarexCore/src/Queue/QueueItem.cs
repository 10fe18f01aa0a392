/*
 * Wraps one IMediaPreset and forwards every member to it: the tag indexer, Index, Selected,
 * Buffering, Playing, CreateIdentifier, enumeration and Play. Subclasses only add data they
 * receive when constructed.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Queue {
	public abstract class QueueItem : IQueueItem {
		private readonly IMediaPreset preset;

		protected QueueItem(IMediaPreset preset) {
			this.preset = preset;
		}

		public IMediaValue this[ITag tag] => preset[tag];

		public uint Index => preset.Index;
		public bool Selected => preset.Selected;
		public bool Buffering => preset.Buffering;
		public bool Playing => preset.Playing;

		public IMediaPresetIdentifier CreateIdentifier() {
			return preset.CreateIdentifier();
		}

		public IEnumerator<KeyValuePair<ITag, IMediaValue>> GetEnumerator() {
			return preset.GetEnumerator();
		}

		public Task Play() {
			return preset.Play();
		}

		/// <summary>
		/// The non-generic enumerator is the preset's own, so both enumeration paths yield the same
		/// tag and value pairs.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return preset.GetEnumerator();
		}
	}
}
