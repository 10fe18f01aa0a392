// Marks a fragment as a settings page, with its menu label, icon and order.
using System;

namespace bravarex.ViewUtil
{
    [AttributeUsage(AttributeTargets.Class)]
    internal class Page : Attribute
    {
        public string Label { get; set; }
        public int Icon { get; set; }
        public int Order { get; set; }
    }

    // Marks a fragment shown as a dialog, with its label, icon and order.
    [AttributeUsage(AttributeTargets.Class)]
    internal class DialogViewAttribute : Attribute
    {
        public string Label { get; set; }
        public int Icon { get; set; }
        public int Order { get; set; }
    }
}
