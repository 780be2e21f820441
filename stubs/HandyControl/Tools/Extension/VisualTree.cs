// Stand-in for HandyControl's visual tree helper (HandyControl is served by no package registry).
using System.Windows;
using System.Windows.Media;

namespace HandyControl.Tools.Extension
{
    public static class VisualTree
    {
        /// <summary>
        /// The first FrameworkElement with that Name below the element in the visual tree, or null;
        /// null too when the element is null.
        /// </summary>
        public static FrameworkElement FindDescendantByName(DependencyObject element, string name)
        {
            if (element == null)
                return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is FrameworkElement frameworkElement && frameworkElement.Name == name)
                    return frameworkElement;

                var descendant = FindDescendantByName(child, name);
                if (descendant != null)
                    return descendant;
            }
            return null;
        }
    }
}
