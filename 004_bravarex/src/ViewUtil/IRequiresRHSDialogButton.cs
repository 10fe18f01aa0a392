using AndroidX.Fragment.App;
using System;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Provides an interface for interacting with a dynamic RHS button for a modal window using <see cref="ModalWindow2"/>.
    /// </summary>
    internal interface IRequiresRHSDialogButton
    {
        /// <summary>
        /// Gets a value indicating if the button is currently visible to the user.
        /// </summary>
        bool DialogButtonVisible { get; }

        /// <summary>
        /// Gets a value indicating if the button is enabled for user interaction.
        /// 
        /// NOTE: You can leave the button visible and disable the use of this while
        /// doing other work and then enable it once the work is done.
        /// </summary>
        bool DialogButtonEnabled { get; }

        /// <summary>
        /// Gets the title of the button to use once the button become visible.
        /// </summary>
        string DialogButtonTitle { get; }

        /// <summary>
        /// Gets the action to execute when the button is pressed.
        /// </summary>
        Action OnDialogButtonPressed { get; }

        /// <summary>
        /// Gets the action to execute when the button changes 'state', whatever that means for the user,
        /// whether that's visibility, title, action, enabled status
        /// </summary>
        Action RefreshDialogButton { set; }
    }
}
