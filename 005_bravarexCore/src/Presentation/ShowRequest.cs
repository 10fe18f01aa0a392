using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace bravarex.Core.Presentation
{
    /// <summary>
    /// Represents a request to display a new View
    /// </summary>
    internal class ShowRequest : IShowRequest
    {
        /// <summary>
        /// Wraps an existing view model instance in a request, so the framework uses that instance
        /// rather than building a new one.
        /// </summary>
        public ShowRequest(IMvxViewModel viewModel, IDictionary<string, string> presentationHint) : this(new MvxViewModelInstanceRequest(viewModel), presentationHint){}

        public ShowRequest(MvxViewModelRequest viewModelRequest, IDictionary<string, string> presentationHint)
        {
            this.ViewModelRequest = viewModelRequest;
            // Writes the hints onto the request, so they reach the presenter with it.
            this.ViewModelRequest.PresentationValues = presentationHint;
        }

        /// <summary>
        /// Represents the ViewModel to show
        /// </summary>
        public MvxViewModelRequest ViewModelRequest { get; }
    }

    /// <summary>
    /// Represents a request to close ViewModels
    /// </summary>
    internal class CloseRequest : ICloseRequest
    {
        public CloseRequest(BravarexPresentationHint closeHint)
        {
            this.CloseHint = closeHint;
        }

        public BravarexPresentationHint CloseHint { get; }
    }

    /// <summary>
    /// Represents a request to change the presentation state of the app.
    /// This request can potentially contain multiple requests to show or close ViewModels.
    /// </summary>
    internal class PresentationChange : IPresentationChange
    {
        private readonly List<IShowRequest> showRequests;
        private readonly List<ICloseRequest> closeRequests;

        public PresentationChange()
        {
            this.showRequests = new List<IShowRequest>();
            this.closeRequests = new List<ICloseRequest>();
        }

        public IReadOnlyList<IShowRequest> ShowRequests => this.showRequests;

        public IReadOnlyList<ICloseRequest> CloseRequests => this.closeRequests;

        public void AddShow(IShowRequest request)
        {
            this.showRequests.Add(request);
        }

        public void AddClose(ICloseRequest request)
        {
            this.closeRequests.Add(request);
        }
    }
}
