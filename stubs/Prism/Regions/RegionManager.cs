// Stands in for Prism's Microsoft.Practices.Prism.Regions: views shown in content controls named by region.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Practices.Unity;

[assembly: XmlnsDefinition("http://www.codeplex.com/prism", "Microsoft.Practices.Prism.Regions")]

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Only ContentControl elements can serve as regions here, and any other element makes the cast
    /// throw. Prism also adapts ItemsControl and Selector hosts. Content is set once both the
    /// region's element and a view registered under its name exist, in either order.
    /// </summary>
    public interface IRegionManager
    {
        void RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        // XAML sets the attached property with no region manager at hand, so regions and their
        // views meet in static tables; whichever arrives second fills the region.
        private static readonly Dictionary<string, ContentControl> regions = new Dictionary<string, ContentControl>();
        private static readonly Dictionary<string, Func<object>> views = new Dictionary<string, Func<object>>();

        private readonly IUnityContainer container;

        public RegionManager(IUnityContainer container)
        {
            this.container = container;
        }

        public static void SetRegionName(DependencyObject target, string regionName)
        {
            target.SetValue(RegionNameProperty, regionName);
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            views[regionName] = () => container.Resolve(viewType);
            Fill(regionName);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            regions[(string)e.NewValue] = (ContentControl)d;
            Fill((string)e.NewValue);
        }

        private static void Fill(string regionName)
        {
            ContentControl region;
            Func<object> view;
            if (regions.TryGetValue(regionName, out region) && views.TryGetValue(regionName, out view))
                region.Content = view();
        }
    }
}
