/*
 * Root view model for cloud playlists: a table view with problem-solution support plus delete and
 * rename commands.
 */
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common;
using MvvmCross.Commands;
using System.Collections;

namespace bravarex.Core.Browse.CloudPlaylist.ViewModels
{
    public interface ICloudPlaylistRootViewModel : ITableViewModel, IProblemSolutionsSupportingViewModel
    {
        /// <summary>
        /// Takes a non-generic IEnumerable, so the command receives the selected items untyped and
        /// must cast them itself.
        /// </summary>
        IMvxCommand<IEnumerable> CommandDeletePlaylists { get; }

        IMvxCommand<RenameCommandParameters> CommandRenamePlaylist { get; }
    }
}
