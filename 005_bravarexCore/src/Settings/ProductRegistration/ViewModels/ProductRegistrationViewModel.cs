/*
 * Collects a product registration form and submits it together with the serial numbers of the
 * products shown. OnInitialized reads the house's devices on the watchable thread and then hands
 * the list to the main thread. ConfigureFormItems builds the items. Each item reports edits
 * through OnValueChanged, which stores the value by API key and recomputes CanSubmit. A non-null
 * value on the submit item starts SubmitAsync, but only while CanSubmit holds. SubmitAsync builds
 * the request from the stored values, calls the registration client and turns the outcome into
 * SubmittedSuccessfully, SubmissionDidError and SubmissionMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Configuration.DeviceConfiguration;
using CyreTro.Os.App;
using garviZo;
using garviZo.RequestModels;
using garviZo.ResponseModels;
using MvvmCross;

namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    /// <summary>
    /// Registration form for the products found on the network: name, email, postcode, country
    /// and the mailing-list choice, sent with the products' serial numbers. The last item is the
    /// submit button; giving it a value submits the form.
    /// </summary>
    public class ProductRegistrationViewModel : BravarexViewModelBase<ProductRegistrationViewModelParams>, IProductRegistrationViewModel
    {
        /// <summary>
        /// The API keys name the request fields and key the values dictionary; kSubmitKey only
        /// marks the button, and its value is never stored.
        /// </summary>
        private const string kNameKey = "name";
        private const string kEmailKey = "emailAddress";
        private const string kPostCodeKey = "postCode";
        private const string kCountryKey = "country";
        private const string kMailingListKey = "subscribeToMailingList";
        private const string kSubmitKey = "submit";

        /// <summary>
        /// Latest value each item has reported through OnValueChanged, keyed by API key; a key
        /// never reported reads as null in the request.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        /// <summary>
        /// Null until the first ConfigureFormItems call, and UpdateCanSubmit treats null as not
        /// submittable.
        /// </summary>
        private List<IRegistrationFormItem> formItems;
        /// <summary>
        /// Read only when the form is first built, so it must be set before the first
        /// ConfigureFormItems call to preselect the country.
        /// </summary>
        private string userRegionCountryCode;
        /// <summary>
        /// Empty until the device read started in OnInitialized lands; ProductInfos falls back to
        /// it only when the route supplied no products.
        /// </summary>
        private IList<ProductRegistrationInfo> houseProducts = new List<ProductRegistrationInfo>();
        private string submissionMessage = string.Empty;
        private bool submissionDidError;
        private bool canSubmit;
        private bool isSubmitting;
        private bool submittedSuccessfully;

        public ObservableCollection<IRegistrationFormItem> VisibleRegistrationFormItems { get; } = new ObservableCollection<IRegistrationFormItem>();

        /// <summary>
        /// The products the route names (those the registration prompt found), or else the products in the house.
        /// </summary>
        public IList<ProductRegistrationInfo> ProductInfos => Parameters?.ProductInfos is { Count: > 0 } infos ? infos : houseProducts;

        public string SubmissionMessage { get => submissionMessage; private set => SetProperty(ref submissionMessage, value); }
        public bool SubmissionDidError { get => submissionDidError; private set => SetProperty(ref submissionDidError, value); }
        public bool CanSubmit { get => canSubmit; private set => SetProperty(ref canSubmit, value); }
        public bool IsSubmitting { get => isSubmitting; private set => SetProperty(ref isSubmitting, value); }
        public bool SubmittedSuccessfully { get => submittedSuccessfully; private set => SetProperty(ref submittedSuccessfully, value); }

        /// <summary>
        /// Any non-empty access token counts as logged in.
        /// </summary>
        public bool IsLoggedIn => !string.IsNullOrEmpty(store.GetState().Account.LinnAccount.AccessToken);

        /// <summary>
        /// Prefills the email entry; an account with no email gives an empty string rather than
        /// null.
        /// </summary>
        public string Email => store.GetState().Account.LinnAccount.Email ?? string.Empty;

        /// <summary>
        /// Two-letter region of the device, used to preselect the country.
        /// </summary>
        public string UserRegionCountryCode { set => userRegionCountryCode = value; }

        public override void OnInitialized()
        {
            PageTitle = textProvider.Text("ProductRegistration.Title", "Product Registration");
            // The devices are read on the app thread, as the registration prompt reads them.
            Mvx.IoCProvider.Resolve<IWatchableThread>().Schedule(() =>
            {
                // Each device's current ProductInformation gives the serial number (ProductId),
                // product name and room.
                var products = Mvx.IoCProvider.Resolve<IConfigurableDeviceManager>().GetAllDevices().Select(d => d.ProductInformation.Value)
                    .Select(i => new ProductRegistrationInfo { SerialNumber = i.ProductId, ProductName = i.Name, RoomName = i.Room }).ToList();
                // The list is swapped and announced on the main thread, so bindings see the change
                // there.
                InvokeOnMainThread(() =>
                {
                    houseProducts = products;
                    RaisePropertyChanged(nameof(ProductInfos));
                });
            });
        }

        /// <summary>
        /// Builds the form once; later calls only refresh the visible list.
        /// </summary>
        public void ConfigureFormItems()
        {
            // A second call keeps the existing items and their entered values, and only refreshes
            // the visible list.
            if (formItems == null)
            {
                // The picker shows country names and maps each name back to its three-letter code.
                // The preset value is the code of the device region, e.g. "GB" becomes "GBR".
                var countries = CultureDataLookup.LocalCultureData;
                formItems = new List<IRegistrationFormItem>
                {
                    TextEntry(ERegistrationFormItemContentType.Name, "ProductRegistration.Name", "Name", kNameKey, string.Empty),
                    TextEntry(ERegistrationFormItemContentType.Email, "ProductRegistration.Email", "Email", kEmailKey, Email),
                    TextEntry(ERegistrationFormItemContentType.Postcode, "ProductRegistration.Postcode", "Postcode", kPostCodeKey, string.Empty),
                    new RegistrationFormItem(ERegistrationFormItemType.Picker, ERegistrationFormItemContentType.Country,
                        textProvider.Text("ProductRegistration.Country", "Country"), CountryCodeOfRegion(userRegionCountryCode),
                        countries.Select(c => c.Name).ToList(), countries.ToDictionary(c => c.Name, c => c.Code), kCountryKey, true, OnValueChanged),
                    new RegistrationFormItem(ERegistrationFormItemType.Switch, ERegistrationFormItemContentType.Default,
                        textProvider.Text("ProductRegistration.MailingList", "Keep me informed about news and offers"), bool.FalseString,
                        null, null, kMailingListKey, false, OnValueChanged),
                    new RegistrationFormItem(ERegistrationFormItemType.Button, ERegistrationFormItemContentType.Default,
                        textProvider.Text("ProductRegistration.Submit", "Submit"), null, null, null, kSubmitKey, false, OnValueChanged),
                };
            }

            // Rebuilt in form order from all items each call, keeping those whose ShouldDisplay
            // holds.
            VisibleRegistrationFormItems.Clear();
            foreach (var item in formItems.Where(i => i.VisibilityInfo.ShouldDisplay))
            {
                VisibleRegistrationFormItems.Add(item);
            }
            // Checks every required item, hidden ones included.
            UpdateCanSubmit();
        }

        private RegistrationFormItem TextEntry(ERegistrationFormItemContentType contentType, string titleKey, string title, string apiKey, string value)
        {
            // Text entries are always required. The country picker is also required, while the
            // switch and the button are not.
            return new RegistrationFormItem(ERegistrationFormItemType.TextEntry, contentType, textProvider.Text(titleKey, title), value, null, null, apiKey, true, OnValueChanged);
        }

        private static string CountryCodeOfRegion(string regionCode)
        {
            try
            {
                // RegionInfo throws ArgumentException for an unknown region name. That case, and a
                // null or empty region, give an empty code, so the required country stays empty
                // and CanSubmit stays false until the user picks one.
                return string.IsNullOrEmpty(regionCode) ? string.Empty : new RegionInfo(regionCode).ThreeLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        private void OnValueChanged(string apiKey, string value)
        {
            // A null value on the submit item is ignored. While a submission runs CanSubmit is
            // false, so a second press starts nothing.
            if (apiKey == kSubmitKey)
            {
                if (value != null && CanSubmit)
                {
                    // Not awaited; SubmitAsync catches client failures itself.
                    _ = SubmitAsync();
                }
                return;
            }

            values[apiKey] = value;
            UpdateCanSubmit();
        }

        private void UpdateCanSubmit()
        {
            // Whitespace-only counts as empty. With Name, Email, Postcode and Country all
            // required, a single blank field keeps the button disabled.
            CanSubmit = !IsSubmitting && formItems != null
                && formItems.Where(i => i.IsRequired).All(i => !string.IsNullOrWhiteSpace(i.Value));
        }

        private async Task SubmitAsync()
        {
            // IsSubmitting is set before recomputing, so CanSubmit turns false for the whole
            // request.
            IsSubmitting = true;
            UpdateCanSubmit();
            // The mailing-list switch value is parsed as a bool; a missing or unparsable value
            // sends false.
            var model = new CRMFormSubmissionRequestModel
            {
                Name = values.GetValueOrDefault(kNameKey),
                EmailAddress = values.GetValueOrDefault(kEmailKey),
                PostCode = values.GetValueOrDefault(kPostCodeKey),
                Country = values.GetValueOrDefault(kCountryKey),
                SubscribeToMailingList = bool.TryParse(values.GetValueOrDefault(kMailingListKey), out var subscribe) && subscribe,
                SerialNumbers = ProductInfos.Select(p => p.SerialNumber).ToArray(),
            };

            string[] errors;
            bool succeeded;
            // Any exception from resolving the client or from the call is logged and treated as a
            // failure with no error list, which selects the generic failure text.
            try
            {
                (succeeded, errors) = await Mvx.IoCProvider.Resolve<IProductRegistrationClient>().SubmitRegistrationForm(model, CancellationToken.None);
            }
            catch (Exception e)
            {
                log.With(nameof(ProductRegistrationViewModel), nameof(SubmitAsync)).Write("Failed", e);
                (succeeded, errors) = (false, null);
            }

            SubmittedSuccessfully = succeeded;
            SubmissionDidError = !succeeded;
            // On failure, server errors are joined one per line; e.g. ["a","b"] becomes "a" +
            // Environment.NewLine + "b". Only an empty or null list falls back to the generic
            // text.
            SubmissionMessage = succeeded
                ? textProvider.Text("ProductRegistration.Success", "Thank you, your products are registered.")
                : errors is { Length: > 0 } ? string.Join(Environment.NewLine, errors) : textProvider.Text("ProductRegistration.Failure", "Registration failed, please try again.");
            // Cleared last so that CanSubmit can turn true again, which allows another submission
            // even after a success.
            IsSubmitting = false;
            UpdateCanSubmit();
        }
    }
}
