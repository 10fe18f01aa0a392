/*
 * OAuth login flow for a service: title, service id, cancel, async login URL, and redirect
 * completion.
 */
using MvvmCross.Commands;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IOAuthLoginViewModel : INotifyPropertyChanged
    {
        string LoginTitle { get; }

        string ServiceId { get; }

        IMvxCommand CommandCancel { get; }

        Task<string> GetLoginUrl();

        /// <summary>
        /// The bool result tells the caller whether the given URL finished the flow.
        /// </summary>
        bool Finish(Uri url);
    }
}
