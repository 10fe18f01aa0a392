/*
 * Deferral request body: the serial numbers plus a maybeLater flag that is always serialised as
 * true.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace garviZo.RequestModels
{
    public class RegistrationMaybeLaterRequestModel : IDeferCheckRequestViewModel
    {
        [JsonProperty("serialNumbers")]
        public List<string> SerialNumbers { get; set; }

        [JsonProperty("maybeLater")]
        public bool MaybeLater => true;
    }
}
