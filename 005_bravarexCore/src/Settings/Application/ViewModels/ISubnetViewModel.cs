/*
 * Offers the available Subnet values as a read-only list, with a command that receives the chosen
 * Subnet.
 */
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using bravarex.Core.Common.ViewModels;


namespace bravarex.Core.Settings.Application.ViewModels
{
    public interface ISubnetViewModel : IBravarexViewModel, IMvxViewModel
    {
        IReadOnlyList<Subnet> Subnets { get; }

        IMvxCommand<Subnet> CommandSelect { get; }
    }
}
