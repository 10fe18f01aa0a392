/*
 * Exposes watchable privacy policy details and an async call that accepts the current policy with
 * crash-reporting and analytics flags.
 */
using System;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public interface IProxyPrivacy : IProxy, IDisposable
    {
        IWatchable<IPrivacyPolicyDetails> PolicyDetails { get; }

        Task AcceptCurrentPolicy(bool crashReportingEnabled, bool analyticsEnabled);
    }
}
