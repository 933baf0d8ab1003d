// Stand-in for Prism's region manager (Prism.Regions): the Prism package is not served here. A region is
// an ItemsControl or ContentControl marked with RegionManager.RegionName; views registered for that name
// are created by their factory and shown in every such control, whichever comes first.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
    }

    public class RegionManager : IRegionManager
    {
        private static readonly Dictionary<string, List<Func<object>>> Views = new Dictionary<string, List<Func<object>>>();
        private static readonly Dictionary<string, List<DependencyObject>> Hosts = new Dictionary<string, List<DependencyObject>>();

        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            Entry(Views, regionName).Add(getContentDelegate);
            foreach (var host in Entry(Hosts, regionName))
                Show(host, getContentDelegate());
            return this;
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var name = e.NewValue as string;
            if (string.IsNullOrEmpty(name))
                return;
            Entry(Hosts, name).Add(d);
            foreach (var factory in Entry(Views, name))
                Show(d, factory());
        }

        private static List<T> Entry<T>(Dictionary<string, List<T>> map, string name)
        {
            if (!map.TryGetValue(name, out var list))
                map[name] = list = new List<T>();
            return list;
        }

        private static void Show(DependencyObject host, object view)
        {
            if (host is ItemsControl items)
                items.Items.Add(view);
            else if (host is ContentControl content)
                content.Content = view;
        }
    }
}
