namespace StreamingService.Airable
{
    /// <summary>
    /// Additional construction parameters required by AirableBackedStreamingService, in addition to the shared
    /// parameters handled by the base class.
    /// </summary>
    internal class AirableBackedStreamingServiceConstructionParams : StreamingServiceConstructionParams2
    {
        /// <summary>
        /// Only these two values go to the base. The login method and the factories below are
        /// assigned afterwards and stay null or default until set.
        /// </summary>
        public AirableBackedStreamingServiceConstructionParams(
            string serviceId,
            IStreamingServiceStatusLocalisation statusLocalisation)
            : base(serviceId, statusLocalisation)
        {
        }

        public EPreferredLoginMethod ServiceLoginMethod {get; set;}

        public OAuthBackedEndpointFactory OAuthBackedEndpointFactory {get; set;}

        public UsernamePasswordBackedEndpointFactory UsernamePasswordBackedEndpointFactory { get; set; }

        public AirableBackedStreamingService.LoginHandlerFactory LoginHandlerFactory { get; set; }

        public AirableOAuthBackedStreamingService.LoginHandlerFactory OAuthLoginHandlerFactory { get; set; }

    }
}
