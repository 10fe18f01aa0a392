/*
 * Describes an app update screen: whether an update is available, its version and release notes,
 * and an update command.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.AppUpdate.ViewModels
{
    public interface IAppUpdateViewModel : IBravarexViewModel, IMvxViewModel
    {
        bool Available { get; }

        string Version { get; }

        IReadOnlyList<string> Notes { get; }

        /// <summary>
        /// Injects the IAppUpdateInvoker callback from outside, so other code decides how the
        /// update actually starts.
        /// </summary>
        void SetUpdateInvoker(IAppUpdateInvoker invoker);

        IMvxCommand CommandUpdate { get; }
    }
}
