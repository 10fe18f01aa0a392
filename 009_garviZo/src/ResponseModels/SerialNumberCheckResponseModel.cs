/*
 * Reply to a serial-number check: registration info for each product plus a next check-in date,
 * kept as an untyped object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace garviZo.ResponseModels
{
    public class SerialNumberCheckResponseModel
    {
        [JsonProperty("productRegistrationInfos")]
        public List<ProductRegistrationInfo> ProductRegistrationInfos { get; set; }

        [JsonProperty("nextCheckInDate")]
        public object NextCheckInDate { get; set; }
    }

    public class ProductRegistrationInfo
    {
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        /// <summary>
        /// Read through EscapedStringJsonConverter, so room names arrive percent-encoded, e.g.
        /// "Living Room" becomes "Living%20Room"; a JSON null stays null.
        /// </summary>
        [JsonProperty("roomName")]
        [JsonConverter(typeof(EscapedStringJsonConverter))]
        public string RoomName { get; set; }
    }
}
