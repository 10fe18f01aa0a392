/*
 * Disposable login object that asynchronously starts a limited-input flow, returning cloud
 * playlist flow details.
 */
using System;
using System.Threading.Tasks;

namespace StreamingService.OAuth
{
    public interface ICloudPlaylistOAuthLogin : IDisposable
    {
        Task<CloudPlaylistLimitedInputFlowDetails> BeginLimitedInputFlow();
    }
}
