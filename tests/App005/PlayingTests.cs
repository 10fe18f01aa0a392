// The queue of the started app's current room, down to the simulated device's playlist.
using System.Linq;
using System.Threading;
using bravarex.Core.Queue;
using bravarex.Core.Queue.ViewModels;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class PlayingTests
    {
        private readonly AppFixture iApp;

        public PlayingTests(AppFixture aApp) { iApp = aApp; }

        /// <summary>
        /// Header rows are skipped, so only track titles are compared with the device's playlist.
        /// </summary>
        private string[] Shown(QueueViewModel aQueue) => aQueue.QueueItems.Where(i => i is not QueueItemHeader).Select(i => i[iApp.Tags.Audio.Title].Value).ToArray();

        [Fact]
        public void TheQueueShowsThePlaylistAndDeletingAnItemRemovesItFromTheDevice()
        {
            iApp.Select("Lounge");
            iApp.Fill("Lounge", "Blue Train", "Moment's Notice");
            var queue = iApp.Queue;
            iApp.WaitFor(() => Shown(queue).SequenceEqual(new[] { "Blue Train", "Moment's Notice" }));
            // The item is read on the main thread, where the queue's list is changed.
            var first = iApp.OnMain(() => queue.QueueItems.Where(i => i is not QueueItemHeader).First());
            // Execute is only called once CanExecute reports true for that item.
            iApp.WaitFor(() => queue.CommandDeleteItem.CanExecute(first));
            iApp.OnMain(() => queue.CommandDeleteItem.Execute(first));
            // The device's playlist is checked first, then the queue is waited on to follow it.
            iApp.Eventually(() => iApp.Titles("Lounge").SequenceEqual(new[] { "Moment's Notice" }));
            iApp.WaitFor(() => Shown(queue).SequenceEqual(new[] { "Moment's Notice" }));
        }
    }
}
