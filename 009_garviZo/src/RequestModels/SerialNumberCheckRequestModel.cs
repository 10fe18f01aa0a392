/*
 * Request body for a serial-number check: a products array whose entries carry the serial under
 * "sn", plus the product and room names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace garviZo.RequestModels
{
    public class SerialNumberCheckRequestModel
    {
        [JsonProperty("products")]
        public List<SerialNumberCheckProduct> Products { get; set; }
    }

    public class SerialNumberCheckProduct
    {
        [JsonProperty("sn")]
        public string Sn { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("roomName")]
        public string RoomName { get; set; }
    }
}
