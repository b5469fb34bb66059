using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Encryption;
using OPCUAViewModel;
using ScreenSettings;
using ScreenSettings.Entities;
using Utilities.WPF;

namespace LandeVo
{
    /// <summary>
    /// The designer side of a screen document, on its WPF canvas: the canvas read from and written
    /// to the screen's XAML, symbols merged into the settings, and the "problematic" XAML of
    /// elements that the XAML writer cannot give back (bindings, resource references), which is
    /// kept from the source and put back in place of the writer's output when the screen is saved.
    /// ScreenSettings has no WPF (the web HMI uses it), so these are extension methods here.
    /// </summary>
    internal static class ScreenDocumentEditing
    {
        private static readonly DependencyProperty[] LayoutProperties = { FrameworkElement.WidthProperty, FrameworkElement.HeightProperty, Canvas.LeftProperty, Canvas.TopProperty };
        private static readonly string[] LayoutAttributes = { "Width", "Height", "Canvas.Left", "Canvas.Top" };

        private sealed class EditState
        {
            /// <summary>Problematic XAML set since the last restore, by element name.</summary>
            public readonly Dictionary<string, string> Pending = new Dictionary<string, string>();
            /// <summary>Problematic XAML written in place of the writer's output at save.</summary>
            public readonly Dictionary<string, string> Saved = new Dictionary<string, string>();
            public readonly HashSet<FrameworkElement> Subscribed = new HashSet<FrameworkElement>();
        }

        private static readonly ConditionalWeakTable<ScreenDocument, EditState> States = new ConditionalWeakTable<ScreenDocument, EditState>();

        private static EditState State(ScreenDocument document) => States.GetValue(document, d => new EditState());

        /// <summary>
        /// A new canvas read from the screen's XAML; a root that is no canvas is put on one.
        /// </summary>
        public static Canvas GetCurrentXamlDocument(this ScreenDocument document)
        {
            object root = XmlHelper.ReadUIElement(document.GetCurrentXamlSourceText(), null);
            Canvas canvas = root as Canvas;
            if (canvas == null)
            {
                canvas = new Canvas();
                if (root is UIElement element)
                    canvas.Children.Add(element);
            }
            return canvas;
        }

        /// <summary>
        /// Writes the canvas as the screen's XAML, with the kept problematic XAML in place of what
        /// the writer gives for those elements, and saves the screen.
        /// </summary>
        public static void SaveCurrentDocument(this ScreenDocument document, Canvas canvas)
        {
            XElement root = XElement.Parse(XamlWriter.Save(canvas));
            foreach (KeyValuePair<string, string> kept in State(document).Saved)
            {
                XElement written = root.Descendants().FirstOrDefault(e => NameOf(e) == kept.Key);
                if (written == null)
                    continue;
                XElement source = XElement.Parse(kept.Value);
                SetName(source, kept.Key);
                foreach (string attribute in LayoutAttributes)
                    if (written.Attribute(attribute) != null)
                        source.SetAttributeValue(attribute, written.Attribute(attribute).Value);
                written.ReplaceWith(source);
            }
            document.SetCurrentXamlSourceText(root.ToString());
            document.SaveToFile(false, false);
        }

        private static string NameOf(XElement element)
        {
            return (string)element.Attribute("Name") ?? (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == "Name");
        }

        private static void SetName(XElement element, string name)
        {
            XAttribute attribute = element.Attribute("Name") ?? element.Attributes().FirstOrDefault(a => a.Name.LocalName == "Name");
            if (attribute != null)
                attribute.Value = name;
            else
                element.SetAttributeValue("Name", name);
        }

        public static void SetProblematicXaml(this ScreenDocument document, FrameworkElement element, string xaml)
        {
            State(document).Pending[element.Name] = xaml;
        }

        /// <summary>
        /// Keeps, for the named element on the canvas and (with children) the named elements below
        /// it, the problematic XAML set for them, to be written back at save. names maps names the
        /// XAML was set under to the names the elements have now.
        /// </summary>
        public static void RestoreProblematicXamlWriter(this ScreenDocument document, Canvas canvas, string name, IDictionary<string, string> names, bool children)
        {
            FrameworkElement element = document.FindInnerControl(canvas, name) as FrameworkElement;
            if (element == null)
                return;
            EditState state = State(document);
            HashSet<string> current = new HashSet<string>(new[] { element }.Concat(children ? element.GetChildrenOfType<FrameworkElement>() : Enumerable.Empty<FrameworkElement>()).Select(e => e.Name));
            foreach (KeyValuePair<string, string> pending in state.Pending.ToList())
            {
                string key = names != null && names.TryGetValue(pending.Key, out string renamed) ? renamed : pending.Key;
                if (!current.Contains(key))
                    continue;
                state.Saved[key] = pending.Value;
                state.Pending.Remove(pending.Key);
            }
        }

        /// <summary>Forgets the problematic XAML set and not restored.</summary>
        public static void CleanProblematicXamlBags(this ScreenDocument document)
        {
            State(document).Pending.Clear();
        }

        /// <summary>
        /// Before a save: the problematic XAML still pending for elements on the canvas is kept, and
        /// the XAML kept for elements no longer on it is dropped. names limits both to those
        /// elements (all for null).
        /// </summary>
        public static void ResolveProblematicXamlOnCanvas(this ScreenDocument document, Canvas canvas, IEnumerable<string> names)
        {
            EditState state = State(document);
            HashSet<string> onCanvas = new HashSet<string>(canvas.GetChildrenOfType<FrameworkElement>().Select(e => e.Name).Where(n => !string.IsNullOrEmpty(n)));
            Func<string, bool> selected = name => names == null || names.Contains(name);
            foreach (KeyValuePair<string, string> pending in state.Pending.Where(p => selected(p.Key) && onCanvas.Contains(p.Key)).ToList())
            {
                state.Saved[pending.Key] = pending.Value;
                state.Pending.Remove(pending.Key);
            }
            foreach (string gone in state.Saved.Keys.Where(k => selected(k) && !onCanvas.Contains(k)).ToList())
                state.Saved.Remove(gone);
        }

        public static bool IsSubscribePropertyChangeXamlWriterProperties(this ScreenDocument document, FrameworkElement element)
        {
            return State(document).Subscribed.Contains(element);
        }

        /// <summary>
        /// Follows the element's size and position: a change marks the screen for saving and is
        /// copied into the problematic XAML kept for it.
        /// </summary>
        public static void SubscribePropertyChangeXamlWriterProperties(this ScreenDocument document, FrameworkElement element, string name)
        {
            EditState state = State(document);
            if (!state.Subscribed.Add(element))
                return;
            for (int i = 0; i < LayoutProperties.Length; i++)
            {
                string attribute = LayoutAttributes[i];
                DependencyProperty property = LayoutProperties[i];
                DependencyPropertyDescriptor.FromProperty(property, element.GetType()).AddValueChanged(element, (sender, e) =>
                {
                    foreach (Dictionary<string, string> bag in new[] { state.Saved, state.Pending })
                    {
                        if (!bag.TryGetValue(name, out string xaml))
                            continue;
                        XElement source = XElement.Parse(xaml);
                        source.SetAttributeValue(attribute, Convert.ToString(element.GetValue(property), System.Globalization.CultureInfo.InvariantCulture));
                        bag[name] = source.ToString();
                    }
                    document.NeedsSave = true;
                });
            }
        }

        public static void AddListAssembly(this ScreenDocument document, IEnumerable<string> assemblies)
        {
            foreach (string assembly in assemblies.Where(a => !document.ListAssemblies.Contains(a)).ToList())
                document.ListAssemblies.Add(assembly);
        }

        /// <summary>The entry of the element and those of the elements inside it ("Name_...").</summary>
        public static List<string> GetListInners(this ScreenDocument document, string name)
        {
            return document.MapScreenEntities.Keys.Where(k => k == name || k.StartsWith(name + "_", StringComparison.Ordinal)).ToList();
        }

        /// <summary>
        /// Merges the entries of a settings document (a symbol's drop settings) into the screen's.
        /// With rootName, the entry that prefixes all the others is the symbol's root: it and the
        /// entries below it are renamed to rootName. names then renames entries to the names the
        /// elements were registered under. Provider and path, when given, are set on each entry.
        /// Returns the names merged.
        /// </summary>
        public static List<string> MergeDocument(this ScreenDocument document, string settings, IDictionary<string, string> names, string rootName, string provider, string path)
        {
            List<string> merged = new List<string>();
            if (string.IsNullOrEmpty(settings))
                return merged;
            ScreenObjectsSettingsMap entries = Utilities.XmlHelper.FromXml<ScreenDocument>(settings).MapScreenEntities;
            string root = rootName == null ? null : entries.Keys.OrderBy(k => k.Length).FirstOrDefault(k => entries.Keys.All(o => o.StartsWith(k, StringComparison.Ordinal)));
            foreach (KeyValuePair<string, ScreenEntity> entry in entries)
            {
                string key = root != null ? rootName + entry.Key.Substring(root.Length) : entry.Key;
                if (names != null && names.TryGetValue(key, out string registered))
                    key = registered;
                if (provider != null)
                    entry.Value.SourceSymbolProvider = provider;
                if (path != null)
                    entry.Value.SourceSymbolPath = path;
                document.MapScreenEntities[key] = entry.Value;
                merged.Add(key);
            }
            return merged;
        }

        /// <summary>
        /// Records on the element's entry (made when missing), and with children on those of the
        /// named elements below it, the library symbol it comes from.
        /// </summary>
        public static void SetSourceProviderPath(this ScreenDocument document, FrameworkElement element, string provider, string path, bool children)
        {
            foreach (FrameworkElement item in new[] { element }.Concat(children ? element.GetChildrenOfType<FrameworkElement>() : Enumerable.Empty<FrameworkElement>()).Where(e => !string.IsNullOrEmpty(e.Name)))
            {
                if (!document.MapScreenEntities.TryGetValue(item.Name, out ScreenEntity entity))
                    document.MapScreenEntities[item.Name] = entity = new ScreenEntity();
                entity.SourceSymbolProvider = provider;
                entity.SourceSymbolPath = path;
            }
        }

        /// <summary>
        /// Loads the library symbol a linked placeholder names (its entry's provider and path, or
        /// the ones given) into the placeholder: the symbol's XAML (kept encrypted by a library,
        /// plain in the toolbox) becomes its content; then, as asked, the symbol's names are
        /// registered on the canvas, its drop settings merged, its brushes resolved and its
        /// problematic XAML kept; without keepSize the symbol fills the placeholder. False (or the
        /// exception with throwOnError) when the symbol cannot be loaded.
        /// </summary>
        public static bool LoadRepositoryItem(this ScreenDocument document, ContentControl control, Canvas canvas, string name, string provider, string path, string dropSettings, IDictionary<string, string> names,
            bool registerNames, bool mergeSettings, bool resolveBrushes, bool restoreProblematic, bool keepSize, bool throwOnError)
        {
            try
            {
                document.MapScreenEntities.TryGetValue(name, out ScreenEntity entity);
                provider = provider ?? entity?.SourceSymbolProvider;
                path = path ?? entity?.SourceSymbolPath;
                string file = File.Exists(path) ? path : RijndaelCipher.DecryptString(path, null);
                string xaml = PlainText(File.ReadAllText(file));
                FrameworkElement content = (FrameworkElement)XmlHelper.ReadUIElement(xaml, null);
                if (!keepSize)
                {
                    content.Width = double.NaN;
                    content.Height = double.NaN;
                }
                control.Content = content;
                if (registerNames)
                    names = canvas.RegisterName(content, true, true);
                if (mergeSettings)
                {
                    string settingsFile = ScreenDocument.GetSettingsFileName(file);
                    document.MergeDocument(dropSettings ?? (File.Exists(settingsFile) ? PlainText(File.ReadAllText(settingsFile)) : null), names, null, provider, path);
                }
                if (resolveBrushes)
                    document.ResolveEntityBrushAndPen(canvas, content, null, null);
                if (restoreProblematic)
                    document.RestoreProblematicXamlWriter(canvas, content.Name, names, true);
                return true;
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;
                return false;
            }
        }

        /// <summary>Library files are kept encrypted, toolbox files plain: text that does not decrypt is plain.</summary>
        private static string PlainText(string text)
        {
            try
            {
                return RijndaelCipher.DecryptString(text, null);
            }
            catch (Exception)
            {
                return text;
            }
        }

        public static UIElement FindInnerControl(this ScreenDocument document, Canvas canvas, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return canvas.FindName(name) as UIElement ?? canvas.GetChildrenOfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
        }

        /// <summary>
        /// Gives the element and the elements inside it a fill and stroke of their own, the ones
        /// given or clones of their shared (frozen) ones, so that a tag bound to one element can
        /// change its colours without changing every element that shares the brush.
        /// </summary>
        public static void ResolveEntityBrushAndPen(this ScreenDocument document, Canvas canvas, FrameworkElement element, Brush brush, Pen pen)
        {
            foreach (DependencyObject item in new DependencyObject[] { element }.Concat(element.GetChildrenOfType<DependencyObject>()))
            {
                if (item is Shape shape)
                {
                    shape.Fill = Own(brush ?? shape.Fill);
                    shape.Stroke = Own(pen?.Brush ?? shape.Stroke);
                    if (pen != null)
                        shape.StrokeThickness = pen.Thickness;
                }
                else if (item is Control control)
                {
                    control.Background = Own(brush ?? control.Background);
                    control.BorderBrush = Own(pen?.Brush ?? control.BorderBrush);
                }
                else if (item is Panel panel)
                    panel.Background = Own(brush ?? panel.Background);
            }
        }

        private static Brush Own(Brush brush)
        {
            return brush != null && brush.IsFrozen ? brush.Clone() : brush;
        }

        /// <summary>
        /// Binds a tag dropped on the element to its content property ("Value" when the element is
        /// unknown or has none). True when the binding changed; the screen then needs saving.
        /// </summary>
        public static bool OnDropReference(this ScreenEntity entity, OPCUAEntityReference tag)
        {
            if (tag == null)
                return false;
            string property = (entity.Entity != null ? entity.Entity.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true).OfType<ContentPropertyAttribute>().FirstOrDefault()?.Name : null) ?? "Value";
            if (entity.SourceEntityReferences == null)
                entity.SourceEntityReferences = new Dictionary<string, OPCUAEntityReference>();
            if (entity.SourceEntityReferences.TryGetValue(property, out OPCUAEntityReference bound) && ReferenceEquals(bound, tag))
                return false;
            entity.SourceEntityReferences[property] = tag;
            if (entity.Document != null)
                entity.Document.NeedsSave = true;
            return true;
        }
    }
}
