using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using Net.Services;
using Net.Services.Trace;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// View of a vertical panel: its items one under another.
    /// </summary>
    public class VerticalPanelView : UserControl
    {
        public VerticalPanelView()
        {
            var items = new ItemsControl { ItemTemplate = ItemViewTemplate() };
            items.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            Content = new ScrollViewer { VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, Content = items };
        }

        /// <summary>
        /// Shows each item through its own view: a ContentControl whose cal:View.Model is the item.
        /// </summary>
        internal static DataTemplate ItemViewTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentControl));
            content.SetBinding(Caliburn.Micro.View.ModelProperty, new Binding());
            return new DataTemplate { VisualTree = content };
        }
    }

    /// <summary>
    /// View of a group of values: a titled frame around its items.
    /// </summary>
    public class GroupBoxView : UserControl
    {
        public GroupBoxView()
        {
            var items = new ItemsControl { ItemTemplate = VerticalPanelView.ItemViewTemplate() };
            items.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            var box = new GroupBox { Content = items };
            box.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("DisplayName"));
            Content = box;
        }
    }

    /// <summary>
    /// A screen whose properties are checked by rules: a rule names the property, the condition
    /// under which it is wrong and the message shown then.
    /// </summary>
    public class ValidatingScreen : Screen, IDataErrorInfo
    {
        public class ValidationRule
        {
            private readonly ValidatingScreen _owner;

            internal ValidationRule(ValidatingScreen owner, string property)
            {
                _owner = owner;
                Property = property;
            }

            public string Property { get; }
            internal Func<bool> IsWrong { get; private set; } = () => false;
            internal Func<string> Text { get; private set; } = () => null;

            public ValidationRule Condition(Func<bool> isWrong)
            {
                IsWrong = isWrong ?? throw new ArgumentNullException(nameof(isWrong));
                _owner.NotifyOfPropertyChange(() => _owner.HasError);
                return this;
            }

            public ValidationRule Message(Func<string> text)
            {
                Text = text;
                return this;
            }
        }

        private readonly List<ValidationRule> _rules = new List<ValidationRule>();

        public ValidationRule AddValidationRule<T>(Expression<Func<T>> property)
        {
            var rule = new ValidationRule(this, property.GetMemberInfo().Name);
            _rules.Add(rule);
            return rule;
        }

        public bool HasError => _rules.Any(r => r.IsWrong());

        public string this[string columnName]
        {
            get { return _rules.Where(r => r.Property == columnName && r.IsWrong()).Select(r => r.Text()).FirstOrDefault(); }
        }

        public string Error
        {
            get { return _rules.Where(r => r.IsWrong()).Select(r => r.Text()).FirstOrDefault(); }
        }
    }

    /// <summary>
    /// The other tools that open the same device, as the device browser shows them.
    /// </summary>
    public class SharedLinksViewModel : Screen
    {
        public SharedLinksViewModel(IEnumerable<IDeviceAppLink> links, DeviceInfo info)
        {
            var auth = IoC.Get<IAuthService>();
            var tracer = TracerFactory.GetTracerTormeno(IoC.Get<IUrbHost>());
            foreach (var link in links.Where(c => !(c is RcuLocGlideLink)).OrderBy(c => c.OrderNumber))
            {
                var vm = new DeviceAppLinkViewModel(link, tracer, auth);
                vm.Update(info);
                if (vm.IsVisible)
                    Links.Add(vm);
            }
        }

        public BindableCollection<DeviceAppLinkViewModel> Links { get; } = new BindableCollection<DeviceAppLinkViewModel>();
    }
}
