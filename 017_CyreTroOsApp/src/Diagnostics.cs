/*
 * Keeps a set of diagnostic tests keyed by Id and runs them together, merging their outputs into
 * one list. The framework is itself an IDiagnostics with Id "all", so Find can return either the
 * framework or a single registered test. DiagnosticsOutput is the settable record that carries one
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public class DiagnosticsOutput : IDiagnosticsOutput
    {
        public DiagnosticsOutput()
        {
            // Outputs are HTML-escaped by default; a test has to clear this flag to emit raw
            // markup.
            ShouldEscapeHtml = true;
        }
        public IDiagnostics Diagnostics { get; set; }
        public EDiagnosticsStatus Status { get; set; }
        public String Summary { get; set; }
        public String Details { get; set; }
        public Exception Exception { get; set; }
        public Boolean ShouldEscapeHtml { get; set; }
    }

    public class DiagnosticsFramework : IDiagnosticsFramework, IDiagnostics
    {
        readonly IDictionary<String, IDiagnostics> iTests;
        readonly String iId;
        readonly String iName;

        public DiagnosticsFramework()
        {
            iTests = new Dictionary<String, IDiagnostics>();
            iId = "all";
            iName = "Diagnostics Summary";
        }
        public String Id
        {
            get
            {
                return iId;
            }
        }

        public String Name
        {
            get
            {
                return iName;
            }
        }

        /// <summary>
        /// The lock covers only the calls that start each test's Run; the merge runs later in a
        /// continuation outside the lock. With no registered tests, the result is an already
        /// completed, empty list.
        /// </summary>
        public Task<IEnumerable<IDiagnosticsOutput>> Run(CancellationToken aCancellationToken)
        {
            lock (iTests)
            {
                Task<IEnumerable<IDiagnosticsOutput>>[] tasks = iTests.Values.Select(t => t.Run(aCancellationToken)).ToArray();
                if (tasks.Length == 0)
                {
                    return Task.FromResult<IEnumerable<IDiagnosticsOutput>>(new List<IDiagnosticsOutput>());
                }

                return Task.Factory.ContinueWhenAll(tasks, antecedants =>
                {
                    List<IDiagnosticsOutput> results = new List<IDiagnosticsOutput>();
                    foreach (var antecedant in antecedants)
                    {
                        try
                        {
                            // Reading Result on a faulted or cancelled test throws. The empty
                            // catch drops that test's outputs so that one failure does not fail
                            // the whole run.
                            foreach (var output in antecedant.Result)
                            {
                                results.Add(output);
                            }
                        }
                        catch { }
                    }
                    return (IEnumerable<IDiagnosticsOutput>)results;
                });
            }
        }

        public IEnumerable<IDiagnostics> Tests
        {
            get
            {
                // Returns a snapshot array, so callers can enumerate it while tests are added or
                // removed.
                lock (iTests)
                {
                    return iTests.Values.ToArray();
                }
            }
        }

        public void Add(IDiagnostics aTest)
        {
            lock (iTests)
            {
                // Ids must be unique; Dictionary.Add throws on a duplicate.
                iTests.Add(aTest.Id, aTest);
            }
        }

        public void Remove(IDiagnostics aTest)
        {
            lock (iTests)
            {
                // Removes by Id, so whatever test is registered under that Id is removed, not
                // necessarily this instance.
                iTests.Remove(aTest.Id);
            }
        }

        public IDiagnostics Find(String aId)
        {
            lock (iTests)
            {
                // "all" is checked before the dictionary, so a test registered under "all" can
                // never be returned.
                if (aId == Id)
                {
                    return this;
                }
                else if (iTests.ContainsKey(aId))
                {
                    return iTests[aId];
                }
                return null;
            }
        }
    }
}
