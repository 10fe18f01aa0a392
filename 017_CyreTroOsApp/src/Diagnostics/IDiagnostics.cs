/*
 * Defines diagnostic tests, what they produce and a registry that holds them. Running a test
 * yields outputs, and each output points back to its test. An output carries a status, a summary,
 * details and any exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public enum EDiagnosticsStatus
    {
        eOk,
        eError,
        eAborted
    }

    /// <summary>One diagnostic test; Run gives its outputs.</summary>
    public interface IDiagnostics
    {
        string Id { get; }
        string Name { get; }
        Task<IEnumerable<IDiagnosticsOutput>> Run(CancellationToken aCancellationToken);
    }

    public interface IDiagnosticsOutput
    {
        IDiagnostics Diagnostics { get; }
        EDiagnosticsStatus Status { get; }
        string Summary { get; }
        string Details { get; }
        Exception Exception { get; }
        /// <summary>
        /// Tells whether the output's text is to be HTML-escaped.
        /// </summary>
        bool ShouldEscapeHtml { get; }
    }

    /// <summary>The registry of diagnostic tests.</summary>
    public interface IDiagnosticsFramework
    {
        IEnumerable<IDiagnostics> Tests { get; }
        void Add(IDiagnostics aTest);
        void Remove(IDiagnostics aTest);
        IDiagnostics Find(string aId);
    }
}
