/*
 * Edits a playlist's name and description: the Current values are read-only, the New values are
 * settable for two-way binding, and two parameterless commands either update the details or
 * cancel.
 */
using MvvmCross.Commands;

namespace bravarex.Core.Common.ViewModels.ModifyPlaylistMetadata
{
    public interface IModifyPlaylistMetadataViewModel : IBravarexViewModel
    {
        string CurrentName { get; }

        string CurrentDescription { get; }

        string NewName { get; set; }

        string NewDescription { get; set; }

        IMvxCommand CommandUpdateDetails { get;  }
        
        IMvxCommand CommandCancel { get;  }
    }
}
