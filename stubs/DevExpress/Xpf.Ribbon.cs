// Stand-in for DevExpress.Xpf.Ribbon: plain items controls that draw nothing of their own.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Ribbon
{
    // Holds the page categories.
    public class RibbonControl : ItemsControl
    {
        public RibbonPage SelectedPage { get; set; }
    }

    // Holds the pages.
    public class RibbonDefaultPageCategory : ItemsControl
    {
    }

    // Holds the groups.
    public class RibbonPage : ItemsControl
    {
        public string Caption { get; set; }

        // The page sits in a category, which sits in the ribbon.
        public RibbonControl Ribbon => (Parent as FrameworkElement)?.Parent as RibbonControl;
    }

    // Holds the bar items.
    public class RibbonPageGroup : ItemsControl
    {
        public string Caption { get; set; }
    }
}
