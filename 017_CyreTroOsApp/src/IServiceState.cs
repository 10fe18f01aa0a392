/*
 * State of one service: its id, its visibility, a maximum token count and its token states.
 */
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public interface IServiceState
    {
        string Id { get; }
        bool Visible { get; }
        uint MaxNumberOfTokens { get; }
        IEnumerable<ITokenState> Tokens { get; }
    }
}
