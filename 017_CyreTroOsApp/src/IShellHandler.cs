/*
 * Runs a shell command given as tokens and writes its output through the supplied writer.
 */
using System.Collections.Generic;
using CyreTro.Os;

namespace CyreTro.Os.App
{
    public interface IShellHandler
    {
        void Execute(IEnumerable<string> aTokens, IShellWriter aWriter);
    }
}
