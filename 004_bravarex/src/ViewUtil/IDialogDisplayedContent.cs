using System;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Provides content that can be displayed within a dialog.
    /// </summary>
    internal interface IDialogDisplayedContent
    {
        /// <summary>
        /// The title to use in the title bar when displaying.
        /// </summary>
        string DialogTitle { get; }

        /// <summary>
        /// A callback for when the close button is pressed.
        /// </summary>
        Action OnClose { get; }
    }
}
