// Stand-in of Google.Android.Material: bottom navigation (menu from the layout's app:menu), badges, progress indicators, buttons.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using ResourceTable = Android.Content.Res.ResourceTable;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : FrameLayout
    {
        private IOnItemSelectedListener iListener;
        private readonly Dictionary<int, Badge.BadgeDrawable> iBadges = new Dictionary<int, Badge.BadgeDrawable>();

        public NavigationBarView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var menu = attrs?.GetAttributeValue("http://schemas.android.com/apk/res-auto", "menu");
            Menu = new MenuStandIn(this, menu == null ? 0 : ResourceTable.GetId(menu.Substring(menu.IndexOf('/') + 1), "menu"));
        }

        public interface IOnItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }

        public IMenu Menu { get; }
        public int SelectedItemId { get; private set; }

        public void SetOnItemSelectedListener(IOnItemSelectedListener listener) => iListener = listener;

        public Badge.BadgeDrawable GetOrCreateBadge(int menuItemId)
        {
            if (!iBadges.TryGetValue(menuItemId, out var badge)) iBadges[menuItemId] = badge = new Badge.BadgeDrawable();
            return badge;
        }

        // A tap on a tab: the listener decides whether it becomes the selected one.
        internal bool Select(MenuItemStandIn aItem)
        {
            if (iListener != null && !iListener.OnNavigationItemSelected(aItem)) return false;
            SelectedItemId = aItem.ItemId;
            return true;
        }

        internal sealed class MenuItemStandIn : Java.Lang.Object, IMenuItem
        {
            private readonly NavigationBarView iBar;
            public MenuItemStandIn(NavigationBarView aBar, int aId) { iBar = aBar; ItemId = aId; }
            public int ItemId { get; }
            public IMenuItem SetChecked(bool @checked)
            {
                if (@checked) iBar.SelectedItemId = ItemId;
                return this;
            }
        }

        private sealed class MenuStandIn : Java.Lang.Object, IMenu
        {
            private readonly List<MenuItemStandIn> iItems;

            public MenuStandIn(NavigationBarView aBar, int aMenuId)
            {
                iItems = aMenuId == 0 ? new List<MenuItemStandIn>() : ResourceTable.Menu(aMenuId).Elements()
                    .Select(e => new MenuItemStandIn(aBar, ResourceTable.GetId(((string)e.Attribute((System.Xml.Linq.XNamespace)"http://schemas.android.com/apk/res/android" + "id")).Split('/')[1], "id")))
                    .ToList();
            }

            /// <summary>
            /// An index out of range gives null in this stub, unlike Android, whose menu throws.
            /// </summary>
            public IMenuItem GetItem(int index) => index >= 0 && index < iItems.Count ? iItems[index] : null;
            public IMenuItem FindItem(int id) => iItems.FirstOrDefault(i => i.ItemId == id);
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Badge
{
    public class BadgeDrawable : global::Android.Graphics.Drawables.Drawable
    {
        public int Number { get; set; }
        public int BadgeTextColor { get; set; }
        public int BackgroundColor { get; set; }
        public bool IsVisible { get; private set; } = true;
        /// <summary>
        /// Returns the new visibility here, whereas Android's Drawable.setVisible returns whether
        /// the visibility changed.
        /// </summary>
        public bool SetVisible(bool visible) => IsVisible = visible;
    }
}

namespace Google.Android.Material.ProgressIndicator
{
    public class CircularProgressIndicator : ProgressBar
    {
        public CircularProgressIndicator(Context context) : base(context) { }
        public CircularProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearProgressIndicator : ProgressBar
    {
        public LinearProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
