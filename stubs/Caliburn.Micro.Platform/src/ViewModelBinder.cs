// Stand-in of Caliburn.Micro's ViewModelBinder and name conventions (WPF platform part) for building and
// running the BrasaRio client without the unserved Caliburn.Micro package. A named element is joined to
// the view model member of the same name: a ContentControl shows the property's view model in its view,
// an ItemsControl lists the property (a Selector also follows Active/Selected/Current + singular name,
// so a TabControl named Items follows ActiveItem), a TextBox, TextBlock, CheckBox, Image or Slider binds
// its value, and a Button calls the method (enabled by a Can + name property when there is one).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty BoundModelProperty =
            DependencyProperty.RegisterAttached("BoundModel", typeof(object), typeof(ViewModelBinder), new PropertyMetadata(null));

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement element)
            {
                // A view used again for the same model is already joined.
                if (element.GetValue(BoundModelProperty) != viewModel)
                {
                    element.SetValue(BoundModelProperty, viewModel);
                    element.DataContext = viewModel;
                    if (viewModel != null)
                        foreach (var named in NamedElements(element))
                            ApplyConvention(viewModel.GetType(), named);
                }
            }

            if (viewModel is IViewAware viewAware)
                viewAware.AttachView(view, context);
        }

        /// <summary>
        /// The named elements of the view, not those inside another view placed in it.
        /// </summary>
        private static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var pending = new Stack<DependencyObject>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                if (current is FrameworkElement fe && !string.IsNullOrEmpty(fe.Name))
                    yield return fe;
                if (current != root && (current is UserControl || current is Window))
                    continue;
                foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
                    pending.Push(child);
            }
        }

        private static void ApplyConvention(Type modelType, FrameworkElement element)
        {
            var name = element.Name;
            // Only a public method without parameters is found here, so a Button named after a
            // method that takes arguments calls nothing. Caliburn.Micro also joins methods with
            // parameters and fills the arguments from elements named like the parameters.
            var method = modelType.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (element is ButtonBase button && method != null)
            {
                button.Click += (sender, e) => Invoke(method, ((FrameworkElement)sender).DataContext);
                // Only a bool property serves as the guard here. Caliburn.Micro's action guard
                // also accepts a Can method.
                var guard = modelType.GetProperty("Can" + name);
                if (guard != null && guard.PropertyType == typeof(bool))
                    BindIfFree(element, UIElement.IsEnabledProperty, guard, false);
                return;
            }

            var property = modelType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
                return;

            switch (element)
            {
                case TextBox _:
                    BindIfFree(element, TextBox.TextProperty, property, true);
                    break;
                case TextBlock _:
                    BindIfFree(element, TextBlock.TextProperty, property, false);
                    break;
                case ToggleButton _:
                    BindIfFree(element, ToggleButton.IsCheckedProperty, property, true);
                    break;
                case Image _:
                    BindIfFree(element, Image.SourceProperty, property, false);
                    break;
                case RangeBase _:
                    BindIfFree(element, RangeBase.ValueProperty, property, true);
                    break;
                case ItemsControl itemsControl:
                    BindItems(modelType, itemsControl, property);
                    break;
                case ContentControl _ when !(element is UserControl || element is Window || element is ButtonBase):
                    if (property.PropertyType == typeof(string) || property.PropertyType.IsValueType)
                        BindIfFree(element, ContentControl.ContentProperty, property, false);
                    else
                        BindIfFree(element, View.ModelProperty, property, false);
                    break;
            }
        }

        private static void BindItems(Type modelType, ItemsControl itemsControl, PropertyInfo property)
        {
            BindIfFree(itemsControl, ItemsControl.ItemsSourceProperty, property, false);

            if (itemsControl is Selector)
            {
                var singular = Singular(property.Name);
                var selected = new[] { "Active", "Selected", "Current" }
                    .Select(prefix => modelType.GetProperty(prefix + singular, BindingFlags.Public | BindingFlags.Instance))
                    .FirstOrDefault(p => p != null);
                if (selected != null)
                    BindIfFree(itemsControl, Selector.SelectedItemProperty, selected, true);
            }

            var itemType = property.PropertyType.GetInterfaces().Concat(new[] { property.PropertyType })
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault();
            if (itemType == null || itemType == typeof(string) || itemType.IsValueType)
                return;

            if (itemsControl is TabControl tabControl)
            {
                if (tabControl.ContentTemplate == null && tabControl.ContentTemplateSelector == null)
                    tabControl.ContentTemplate = ModelTemplate();
                if (tabControl.ItemTemplate == null && tabControl.ItemTemplateSelector == null && string.IsNullOrEmpty(tabControl.DisplayMemberPath)
                    && typeof(IHaveDisplayName).IsAssignableFrom(itemType))
                {
                    var header = new FrameworkElementFactory(typeof(TextBlock));
                    header.SetBinding(TextBlock.TextProperty, new Binding(nameof(IHaveDisplayName.DisplayName)));
                    tabControl.ItemTemplate = new DataTemplate { VisualTree = header };
                }

                return;
            }

            // Items that are view models are shown in their views; plain items are left to the view.
            if (itemsControl.ItemTemplate == null && itemsControl.ItemTemplateSelector == null && string.IsNullOrEmpty(itemsControl.DisplayMemberPath)
                && (typeof(IViewAware).IsAssignableFrom(itemType) || ViewLocator.LocateTypeForModelType(itemType) != null))
                itemsControl.ItemTemplate = ModelTemplate();
        }

        private static DataTemplate ModelTemplate()
        {
            var host = new FrameworkElementFactory(typeof(ContentControl));
            host.SetBinding(View.ModelProperty, new Binding());
            host.SetValue(Control.IsTabStopProperty, false);
            return new DataTemplate { VisualTree = host };
        }

        internal static string Singular(string name)
        {
            if (name.EndsWith("ies"))
                return name.Substring(0, name.Length - 3) + "y";
            // Only one trailing "s" is removed, so "Bosses" gives "Bosse" and "Boss" gives "Bos".
            // Caliburn.Micro trims every trailing "s", which gives "Bosse" and "Bo".
            if (name.EndsWith("s"))
                return name.Substring(0, name.Length - 1);
            return name;
        }

        private static void BindIfFree(FrameworkElement element, DependencyProperty target, PropertyInfo source, bool twoWay)
        {
            if (BindingOperations.GetBindingBase(element, target) != null)
                return;

            var binding = new Binding(source.Name)
            {
                Mode = twoWay && source.CanWrite && source.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay
            };
            if (target == TextBox.TextProperty)
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            element.SetBinding(target, binding);
        }

        private static void Invoke(MethodInfo method, object target)
        {
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
