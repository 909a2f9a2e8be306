using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WindowsUI
{
    /// <summary>
    /// Visual tree searches and text box helpers shared by the windows.
    /// </summary>
    public static partial class FMUtils
    {
        /// <summary>
        /// The first descendant of type T, depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (T child in FindVisualChildren<T>(parent))
                return child;
            return null;
        }

        /// <summary>
        /// Every descendant of type T, depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// The nearest ancestor of type T, or null. Past an element that is no visual, such as a
        /// Run, the walk goes on through its logical parent.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = ParentOf(child);
            while (parent != null && !(parent is T))
                parent = ParentOf(parent);
            return parent as T;
        }

        private static DependencyObject ParentOf(DependencyObject element)
        {
            if (element == null)
                return null;
            return element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// Empties the undo history of the box, so a text set by code can't be undone.
        /// </summary>
        public static void ClearUndoStack(TextBox textBox)
        {
            int limit = textBox.UndoLimit;
            textBox.UndoLimit = 0;
            textBox.UndoLimit = limit;
        }
    }
}
