/*
 * Holds no state or behaviour; its only member is an empty public constructor.
 */
namespace bravarex.Core.Common.ViewModels;

public class CloudPlaylistDeleteConfirmationViewModel
{
    public CloudPlaylistDeleteConfirmationViewModel() { }
}
