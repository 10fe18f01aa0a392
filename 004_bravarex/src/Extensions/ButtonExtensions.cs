/*
 * Sets toggle-style button labels. The edit button reads Done while editing and Edit otherwise.
 */
using Android.Widget;

namespace bravarex.Extensions
{
    internal static class ButtonExtensions
    {
        public static void SetEditButtonText(this Button button, bool isEditting)
        {
            // A null button is skipped silently rather than throwing.
            if(button != null)
            {
                button.SetText(isEditting ? Resource.String.action_Done : Resource.String.action_Edit);
            }
        }

        public static void SetSelectAllButtonText(this Button button, bool everythingSelected)
        {
            if(button != null)
            {
                // The label names the next action: Deselect All once everything is selected.
                button.SetText(everythingSelected ? Resource.String.action_Deselect_All : Resource.String.action_Select_All);
            }
        }
    }
}
