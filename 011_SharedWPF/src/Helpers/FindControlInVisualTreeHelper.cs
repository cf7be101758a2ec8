/*
 * Depth-first search of the WPF visual tree for the first descendant of type T, optionally
 * matching a FrameworkElement Name; returns null when nothing matches.
 */
using System.Windows;
using System.Windows.Media;

namespace Shared.WPF.Helpers
{
    public static class FindControlInVisualTreeHelper
    {
        public static T? FindChild<T>(DependencyObject parent, string? childName) where T : DependencyObject
        {
            T? foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Only children that are not T are searched recursively, so a T whose name does
                // not match is skipped together with its subtree.
                if (child is not T castedChild)
                {
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild is not null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    if (child is not FrameworkElement frameworkElement || frameworkElement.Name != childName)
                        continue;
                    
                    foundChild = (T)child;
                    break;
                }
                else
                {
                    // A null or empty childName accepts the first T found in visit order.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
    }
}
