/*
 * Holds a form item's display flag, which starts at visibleByDefault and can be changed later,
 * together with a fixed parent-question key.
 */
namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    public class ItemVisibilityInfo
    {
        public ItemVisibilityInfo(string keyOfParentQuestion, bool visibleByDefault = true)
        {
            KeyOfParentQuestion = keyOfParentQuestion;
            ShouldDisplay = visibleByDefault;
        }

        public bool ShouldDisplay { get; set; }
        public string KeyOfParentQuestion { get; }
    }
}
