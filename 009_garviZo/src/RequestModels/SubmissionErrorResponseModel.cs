/*
 * Error body holding a list of error strings under "errors".
 */
using Newtonsoft.Json;

namespace garviZo.RequestModels
{
    public class SubmissionErrorResponseModel
    {
        [JsonProperty("errors")]
        public string[] Errors { get; set; }
    }
}
