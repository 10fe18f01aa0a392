/*
 * Describes a product-association screen: a header message, a read-only list of cloud association
 * items, and whether it runs during onboarding.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public interface IAssociateProductsViewModel : IBravarexViewModel, IMvxViewModel, IMvxNotifyPropertyChanged
    {
        String HeaderMessage { get; }
        IReadOnlyList<ICloudAssociationItemViewModel> CloudAssociations { get; }
        bool IsOnboarding { get; }
    }
}
