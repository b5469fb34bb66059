using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Utilities.WPF
{
    /// <summary>
    /// Name scopes and logical trees of WPF elements.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Registers the element's name (and, with children, the names below it) in the scope's
        /// name scope. A name the scope already holds for another element gets a number appended,
        /// and the element is renamed. Returns each name given and the name registered; empty when
        /// register is false.
        /// </summary>
        public static IDictionary<string, string> RegisterName(this FrameworkElement scope, FrameworkElement element, bool register, bool children)
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            if (!register)
                return names;
            INameScope nameScope = NameScope.GetNameScope(scope);
            if (nameScope == null)
            {
                nameScope = new NameScope();
                NameScope.SetNameScope(scope, nameScope);
            }
            IEnumerable<FrameworkElement> elements = new[] { element };
            if (children)
                elements = elements.Concat(element.GetChildrenOfType<FrameworkElement>()).ToList();
            foreach (FrameworkElement item in elements)
            {
                if (string.IsNullOrEmpty(item.Name))
                    continue;
                string name = item.Name;
                string unique = name;
                object found = nameScope.FindName(unique);
                for (int i = 1; found != null && found != item; i++)
                {
                    unique = name + i;
                    found = nameScope.FindName(unique);
                }
                item.Name = unique;
                if (found == null)
                    nameScope.RegisterName(unique, item);
                names[name] = unique;
            }
            return names;
        }

        public static void UnregisterName(this FrameworkElement scope, string name)
        {
            INameScope nameScope = NameScope.GetNameScope(scope);
            if (nameScope != null && !string.IsNullOrEmpty(name) && nameScope.FindName(name) != null)
                nameScope.UnregisterName(name);
        }

        /// <summary>
        /// Empties a panel: its children's names leave its name scope and the children leave it.
        /// </summary>
        public static void Dispose(this Panel panel)
        {
            if (panel == null)
                return;
            foreach (FrameworkElement element in panel.GetChildrenOfType<FrameworkElement>().ToList())
                panel.UnregisterName(element.Name);
            panel.Children.Clear();
        }

        /// <summary>
        /// The elements of type T below the given one in its logical tree, depth first.
        /// </summary>
        public static IEnumerable<T> GetChildrenOfType<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject dependencyObject = child as DependencyObject;
                if (dependencyObject == null)
                    continue;
                if (dependencyObject is T match)
                    yield return match;
                foreach (T inner in dependencyObject.GetChildrenOfType<T>())
                    yield return inner;
            }
        }
    }
}
