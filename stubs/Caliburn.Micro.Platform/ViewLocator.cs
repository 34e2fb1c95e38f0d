// Stand-in for Caliburn.Micro 3 (WPF platform): ViewLocator. The view of a view model is the type named like
// it with "ViewModel" turned into "View" (XViewModel -> XView), in the view model's assembly; a base class's
// view serves a derived view model that has none. A view for a context (cal:View.Context) is named after the
// model without the "ViewModel" suffix, then the context: XViewModel shown in context "C" -> X.C. Bind sets the view's DataContext, attaches the view to the
// view model, reports its loading, and binds x:Named elements by Caliburn's plain conventions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// View lookup never consults AssemblySource, unlike Caliburn.Micro. LocateForModel returns the
    /// view, and Bind then sets its DataContext, applies Conventions and attaches it to the model.
    /// </summary>
    public static class ViewLocator
    {
        public static Type LocateTypeForModelType(Type modelType, object context = null)
        {
            for (var type = modelType; type != null && type != typeof(object); type = type.BaseType)
            {
                var name = type.FullName;
                if (name == null)
                    continue;
                var tick = name.IndexOf('`');
                if (tick >= 0)
                    name = name.Substring(0, tick);
                foreach (var candidate in ViewNames(name, context?.ToString()))
                {
                    var viewType = type.Assembly.GetType(candidate, false);
                    if (viewType != null && typeof(UIElement).IsAssignableFrom(viewType) && !viewType.IsAbstract)
                        return viewType;
                }
            }
            return null;
        }

        private static IEnumerable<string> ViewNames(string modelName, string context)
        {
            var names = new List<string>();
            if (modelName.EndsWith("ViewModel"))
                names.Add(modelName.Substring(0, modelName.Length - "Model".Length));
            if (modelName.Contains(".ViewModels."))
                names.Add(modelName.Replace(".ViewModels.", ".Views.").Replace("ViewModel", "View"));
            return string.IsNullOrEmpty(context)
                ? names
                : names.Select(view => view.Substring(0, view.Length - "View".Length) + "." + context);
        }

        /// <summary>The view for the model: the model itself if it is an element, a cached view the model still holds, or a new one.</summary>
        public static UIElement LocateForModel(object model, object context = null)
        {
            if (model is UIElement element)
                return element;
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement cached && !(cached is Window)
                && LogicalTreeHelper.GetParent(cached) == null && System.Windows.Media.VisualTreeHelper.GetParent(cached) == null)
                return cached;
            var viewType = LocateTypeForModelType(model.GetType(), context);
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + model.GetType().FullName + "." };
            // Unlike Caliburn.Micro, no InitializeComponent is called after construction, so a
            // view must load its markup in its own constructor.
            return (UIElement)Activator.CreateInstance(viewType);
        }

        /// <summary>Binds the view to the model.</summary>
        public static void Bind(object model, UIElement view, object context = null)
        {
            PlatformSetup.Install();
            if (ReferenceEquals(model, view) || !(view is FrameworkElement element))
                return;
            element.DataContext = model;
            Conventions.Apply(model, element);
            if (model is IViewAware viewAware)
                viewAware.AttachView(view, context);
            if (model is ViewAware aware)
            {
                if (element.IsLoaded)
                    ReportLoaded(aware, element);
                else
                {
                    RoutedEventHandler onLoaded = null;
                    onLoaded = (s, e) =>
                    {
                        element.Loaded -= onLoaded;
                        ReportLoaded(aware, element);
                    };
                    element.Loaded += onLoaded;
                }
            }
        }

        private static void ReportLoaded(ViewAware model, FrameworkElement view)
        {
            model.RaiseViewLoaded(view);
            // ViewReady follows at ContextIdle priority whether or not the model is active.
            // Caliburn.Micro raises it on the next LayoutUpdated, and waits for activation when
            // the model is inactive.
            view.Dispatcher.BeginInvoke(new Action(() => model.RaiseViewReady(view)), DispatcherPriority.ContextIdle);
        }
    }

    /// <summary>Caliburn's plain x:Name conventions: a button named like a method calls it, an element named like a property binds to it.</summary>
    internal static class Conventions
    {
        public static void Apply(object model, FrameworkElement view)
        {
            var modelType = model.GetType();
            foreach (var element in NamedElements(view))
            {
                // Only buttons and menu items named after a method callable with no arguments get
                // a message. Caliburn.Micro attaches any element named after a method, passing
                // arguments named like its parameters.
                if ((element is ButtonBase || element is MenuItem) && Message.FindMethod(modelType, element.Name, 0) != null)
                {
                    if (string.IsNullOrEmpty(Message.GetAttach(element)))
                        Message.SetAttach(element, element.Name);
                    continue;
                }
                // Only a name matching one whole public property binds. Caliburn.Micro also reads
                // underscores as a path, so A_B binds A.B.
                var property = modelType.GetProperty(element.Name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null)
                    BindProperty(modelType, property, element);
            }
        }

        private static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var pending = new Stack<object>(LogicalTreeHelper.GetChildren(root).Cast<object>());
            while (pending.Count > 0)
            {
                if (!(pending.Pop() is FrameworkElement element))
                    continue;
                if (!string.IsNullOrEmpty(element.Name))
                    yield return element;
                if (element is UserControl || element is Window)
                    continue;
                foreach (var child in LogicalTreeHelper.GetChildren(element))
                    pending.Push(child);
            }
        }

        private static bool IsBound(DependencyObject element, DependencyProperty property)
            => BindingOperations.GetBindingBase(element, property) != null;

        private static void Set(FrameworkElement element, DependencyProperty target, PropertyInfo property, BindingMode mode)
        {
            if (IsBound(element, target))
                return;
            if (mode == BindingMode.TwoWay && !property.CanWrite)
                mode = BindingMode.OneWay;
            element.SetBinding(target, new Binding(property.Name) { Mode = mode });
        }

        /// <summary>Whether values of the type are shown through a located view: view models with a view, or any model behind an interface or abstract type.</summary>
        private static bool HasView(Type type)
        {
            if (type.IsValueType || type == typeof(string) || type == typeof(object))
                return false;
            return type.IsInterface || type.IsAbstract || ViewLocator.LocateTypeForModelType(type) != null;
        }

        private static void BindProperty(Type modelType, PropertyInfo property, FrameworkElement element)
        {
            switch (element)
            {
                case TextBox textBox:
                    // The binding keeps WPF's LostFocus update for TextBox.Text, whereas
                    // Caliburn.Micro's convention updates the property on every change
                    // (PropertyChanged).
                    Set(textBox, TextBox.TextProperty, property, BindingMode.TwoWay);
                    break;
                case TextBlock textBlock:
                    Set(textBlock, TextBlock.TextProperty, property, BindingMode.OneWay);
                    break;
                case ToggleButton toggle:
                    Set(toggle, ToggleButton.IsCheckedProperty, property, BindingMode.TwoWay);
                    break;
                case RangeBase range:
                    Set(range, RangeBase.ValueProperty, property, BindingMode.TwoWay);
                    break;
                case Image image:
                    Set(image, Image.SourceProperty, property, BindingMode.OneWay);
                    break;
                case ItemsControl items:
                    if (IsBound(items, ItemsControl.ItemsSourceProperty))
                        break;
                    Set(items, ItemsControl.ItemsSourceProperty, property, BindingMode.OneWay);
                    if (items is Selector selector)
                    {
                        var selected = SelectedNames(property.Name).Select(n => modelType.GetProperty(n)).FirstOrDefault(p => p != null);
                        if (selected != null)
                            Set(selector, Selector.SelectedItemProperty, selected, BindingMode.TwoWay);
                    }
                    var itemType = ItemType(property.PropertyType);
                    if (itemType?.IsValueType != true && itemType != typeof(string) && items.ItemTemplate == null && items.ItemTemplateSelector == null
                        && string.IsNullOrEmpty(items.DisplayMemberPath) && !(items is DataGrid) && !(items is ListView list && list.View != null))
                    {
                        if (items is TabControl tabs)
                        {
                            var header = new FrameworkElementFactory(typeof(TextBlock));
                            header.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
                            tabs.ItemTemplate = new DataTemplate { VisualTree = header };
                            if (tabs.ContentTemplate == null)
                                tabs.ContentTemplate = View.DefaultTemplate;
                        }
                        else
                        {
                            items.ItemTemplate = View.DefaultTemplate;
                        }
                    }
                    break;
                case ContentControl content when !(content is UserControl):
                    // Here the property's type decides between Content and View.Model, and
                    // templates are not consulted. Caliburn.Micro picks View.Model whenever the
                    // control has no ContentTemplate or selector.
                    if (!HasView(property.PropertyType))
                        Set(content, ContentControl.ContentProperty, property, BindingMode.OneWay);
                    else if (!IsBound(content, View.ModelProperty) && !IsBound(content, ContentControl.ContentProperty))
                        content.SetBinding(View.ModelProperty, new Binding(property.Name));
                    break;
            }
        }

        private static IEnumerable<string> SelectedNames(string name)
        {
            if (name == "Items")
                yield return "ActiveItem";
            var singular = name.EndsWith("ies") ? name.Substring(0, name.Length - 3) + "y"
                : name.EndsWith("s") ? name.Substring(0, name.Length - 1) : name;
            yield return "Active" + singular;
            yield return "Selected" + singular;
            yield return "Current" + singular;
        }

        private static Type ItemType(Type collectionType)
        {
            if (collectionType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(collectionType))
                return null;
            var enumerable = collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? collectionType
                : collectionType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0];
        }
    }
}
