using System;
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.About.ViewModels
{
    /// <summary>
    /// Read-only text for the About screen.
    /// </summary>
    public interface IAboutViewModel : IBravarexViewModel
    {
        string Title { get; }

        string Version { get; }

        string OSVersion { get; }

        string XamarinVersion { get; }

        string Quality { get; }

        string Copyright { get; }
    }
}
