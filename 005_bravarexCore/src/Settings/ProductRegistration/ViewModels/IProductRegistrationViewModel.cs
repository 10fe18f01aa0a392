/*
 * Product registration screen. It exposes the visible form items as an observable collection, the
 * products being registered, and submission status flags and messages. It also carries the login
 * state and email, and a write-only country code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using bravarex.Core.Common.ViewModels;
using garviZo.ResponseModels;

namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    public interface IProductRegistrationViewModel : IBravarexViewModel, IMvxViewModel
    {
        ObservableCollection<IRegistrationFormItem> VisibleRegistrationFormItems { get; }

        IList<ProductRegistrationInfo> ProductInfos { get; }

        String SubmissionMessage { get; }

        bool SubmissionDidError { get; }

        bool CanSubmit { get; }

        bool IsSubmitting { get; }

        bool SubmittedSuccessfully { get; }

        bool IsLoggedIn { get; }

        String Email { get; }

        /// <summary>
        /// This property is write-only. The user's region country code is supplied from outside,
        /// and nothing here reads it back.
        /// </summary>
        String UserRegionCountryCode { set; }

        void ConfigureFormItems();
    }
}
