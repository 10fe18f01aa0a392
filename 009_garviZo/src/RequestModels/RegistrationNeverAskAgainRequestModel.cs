/*
 * Deferral request body: the serial numbers plus a neverAskAgain flag whose read-only getter
 * always yields true.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace garviZo.RequestModels
{
    public class RegistrationNeverAskAgainRequestModel : IDeferCheckRequestViewModel
    {
        [JsonProperty("serialNumbers")]
        public List<string> SerialNumbers { get; set; }

        [JsonProperty("neverAskAgain")]
        public bool NeverAskAgain => true;
    }
}
