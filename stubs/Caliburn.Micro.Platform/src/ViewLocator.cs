// Stand-in of Caliburn.Micro's ViewLocator (WPF platform part) for building and running the BrasaRio
// client without the unserved Caliburn.Micro package. A view model's view is found by name: a namespace
// mapping sends "Src.XViewModel" to "Target.X" + suffix; otherwise "N.XViewModel" goes to "N.XView".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        private static readonly List<KeyValuePair<string, string[]>> mappings = new List<KeyValuePair<string, string[]>>();

        public static void AddNamespaceMapping(string nsSource, string nsTarget, string viewSuffix = "View")
        {
            // The latest mapping is tried first.
            mappings.Insert(0, new KeyValuePair<string, string[]>(nsSource, new[] { nsTarget, viewSuffix }));
        }

        /// <summary>
        /// The full names a view of the given view model type may have, in the order they are tried.
        /// </summary>
        internal static IEnumerable<string> ViewTypeNames(string modelTypeFullName)
        {
            var dot = modelTypeFullName.LastIndexOf('.');
            var ns = dot < 0 ? "" : modelTypeFullName.Substring(0, dot);
            var name = modelTypeFullName.Substring(dot + 1);
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);

            var baseName = name.EndsWith("ViewModel") ? name.Substring(0, name.Length - "ViewModel".Length) : null;
            if (baseName != null)
                foreach (var mapping in mappings.Where(m => m.Key == ns))
                    yield return mapping.Value[0] + "." + baseName + mapping.Value[1];

            if (name.EndsWith("Model") && name.Length > "Model".Length)
                yield return (ns.Length == 0 ? "" : ns + ".") + name.Substring(0, name.Length - "Model".Length);
        }

        internal static Type LocateTypeForModelType(Type modelType)
        {
            foreach (var viewName in ViewTypeNames(modelType.FullName))
                foreach (var assembly in AssemblySource.Instance)
                {
                    var type = assembly.GetType(viewName, false);
                    if (type != null && typeof(UIElement).IsAssignableFrom(type) && !type.IsAbstract)
                        return type;
                }

            return null;
        }

        /// <summary>
        /// The view the model already has for this context is used again; otherwise a new one is
        /// made, or a text saying none was found.
        /// </summary>
        public static UIElement LocateForModel(object model, object context)
        {
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement existing && !(existing is Window))
            {
                // A view is the content of one control only, so it is taken from the previous one.
                if (existing is FrameworkElement { Parent: ContentControl previous })
                    previous.Content = null;
                return existing;
            }

            var viewType = LocateTypeForModelType(model.GetType());
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + model.GetType() + "." };

            return (UIElement)Activator.CreateInstance(viewType);
        }
    }
}
