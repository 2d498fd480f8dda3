using System.Windows;

namespace HealthMonitor
{
    /// <summary>
    /// Lets a DependencyObject look up its ancestors as x.FindAncestor&lt;T&gt;().
    /// </summary>
    static class DependencyObjectExtensions
    {
        public static T FindAncestor<T>(this DependencyObject current) where T : DependencyObject
        {
            return DraggableExtender.FindAncestor<T>(current);
        }
    }
}
