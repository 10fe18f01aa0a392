using System.Windows.Input;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using bravarex.Core.Common.ViewModels;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Provides a stable interface for interacting with app fragments.
    /// </summary>
    interface IBaseFragment
    {
        /// <summary>
        /// Gets the command to use to navigate back.
        /// </summary>
        ICommand CommandNavigateBack { get; }

        /// <summary>
        /// Provides the command to execute when the physical volume up button is pressed.
        /// </summary>
        ICommand CommandPhysicalVolumeUpPressed { get; }

        /// <summary>
        /// Provides the command to execute when the physical volume down button is pressed.
        /// </summary>
        ICommand CommandPhysicalVolumeDownPressed { get; }
    }
}
