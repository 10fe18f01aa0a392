using Android.Widget;

namespace bravarex.Extensions
{
    /// <summary>
    /// Sets toolbar edit and select-all labels; a null button is ignored.
    /// </summary>
    internal static class ButtonExtensions
    {
        public static void SetEditButtonText(this Button button, bool isEditting)
        {
            if(button != null)
            {
                button.SetText(isEditting ? Resource.String.macos_videofull_edit : Resource.String.recent_searches_edit);
            }
        }

        public static void SetSelectAllButtonText(this Button button, bool everythingSelected)
        {
            if(button != null)
            {
                // The label names the next action: Cancel when not everything is selected.
                button.SetText(everythingSelected ? Resource.String.macos_videofull_select_all : Resource.String.cancel);
            }
        }
    }
}
