/*
 * Contract for the product-registration service: check serial numbers, ask to defer checks on
 * serials (permanently when the flag is set), and submit the CRM form, getting success plus error
 * strings.
 */
using System.Threading;
using System.Threading.Tasks;
using garviZo.RequestModels;
using garviZo.ResponseModels;

namespace garviZo
{
    public interface IProductRegistrationClient
    {
        Task<SerialNumberCheckResponseModel> CheckSerialNumbers(SerialNumberCheckRequestModel productsToCheck, CancellationToken cancellationToken);
        Task DeferCheck(string[] serialNumbers, CancellationToken cancellationToken, bool permanently = false);
        Task<(bool, string[] errors)> SubmitRegistrationForm(CRMFormSubmissionRequestModel crmFormSubmissionRequestModel, CancellationToken cancellationToken);
    }
}
