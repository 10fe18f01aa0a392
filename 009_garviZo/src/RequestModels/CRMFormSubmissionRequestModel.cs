/*
 * Request body for a CRM form submission. It carries contact details, the mailing-list opt-in, the
 * serial numbers being registered and a nested set of survey answers, each property mapped to a
 * camelCase JSON name through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace garviZo.RequestModels
{
    public class CRMFormSubmissionRequestModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("postCode")]
        public string PostCode { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Serialised as a JSON boolean, unlike the string-typed contact fields.
        /// </summary>
        [JsonProperty("subscribeToMailingList")]
        public bool SubscribeToMailingList { get; set; }

        /// <summary>
        /// Serial numbers covered by this submission, sent as a JSON array of strings.
        /// </summary>
        [JsonProperty("serialNumbers")]
        public string[] SerialNumbers { get; set; }

        /// <summary>
        /// Nested object of survey answers, written under surveyResponses.
        /// </summary>
        [JsonProperty("surveyResponses")]
        public SurveyResponses SurveyResponses { get; set; }
    }

    /// <summary>
    /// Survey answers: most are strings, while the ownership and multi-hifi flags are booleans and
    /// the demo count is a long sent as a JSON number.
    /// </summary>
    public class SurveyResponses
    {
        [JsonProperty("speakerRangeOwned")]
        public string SpeakerRangeOwned { get; set; }

        [JsonProperty("ampRangeOwned")]
        public string AmpRangeOwned { get; set; }

        [JsonProperty("ownsTurntable")]
        public bool OwnsTurntable { get; set; }

        [JsonProperty("turntableKarouselBearingResponse")]
        public string TurntableKarouselBearingResponse { get; set; }

        [JsonProperty("turntablePowerSupplyResponse")]
        public string TurntablePowerSupplyResponse { get; set; }

        [JsonProperty("turntableSubChassisResponse")]
        public string TurntableSubChassisResponse { get; set; }

        [JsonProperty("turntableBaseboardsResponse")]
        public string TurntableBaseboardsResponse { get; set; }

        [JsonProperty("turntableToneArmResponse")]
        public string TurntableToneArmResponse { get; set; }

        [JsonProperty("turntableCartridgeResponse")]
        public string TurntableCartridgeResponse { get; set; }

        [JsonProperty("turntablePhonoStageResponse")]
        public string TurntablePhonoStageResponse { get; set; }

        [JsonProperty("ownsCompetitorTurntable")]
        public bool OwnsCompetitorTurntable { get; set; }

        [JsonProperty("hasOrganikDac")]
        public string HasOrganikDac { get; set; }

        /// <summary>
        /// Kept as a string, unlike the numeric demo count below it.
        /// </summary>
        [JsonProperty("monthsBetweenDemoAndOrder")]
        public string MonthsBetweenDemoAndOrder { get; set; }

        [JsonProperty("numberOfDemosBeforeOrder")]
        public long NumberOfDemosBeforeOrder { get; set; }

        [JsonProperty("retailerOrderPlacedAt")]
        public string RetailerOrderPlacedAt { get; set; }

        [JsonProperty("hasMoreThanOneHifi")]
        public bool HasMoreThanOneHifi { get; set; }
    }
}
