// Stand-in for Caliburn.Micro 3 (WPF platform): the cal:Message.Attach attached property. Its text is one or
// more messages separated by ';', each "[Event E] = [Action M(args)]" or the short "M(args)" (the element's
// default event: Click for buttons and menu items). When the event fires, M is called on the nearest
// cal:Action.TargetWithoutContext, else on the nearest DataContext, up the element tree that has it; args may be
// $eventArgs, $dataContext, $source, $executionContext or literals. A bool property CanM on that object drives
// the element's IsEnabled.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Caliburn.Micro
{
    /// <summary>
    /// Each message hooks a handler compiled for its event. The target and method are looked up
    /// again every time the event fires, and the handler then calls the method with the resolved
    /// arguments.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static readonly Regex LongForm = new Regex(@"^\[\s*Event\s+(\w+)\s*\]\s*=\s*\[\s*Action\s+(.+)\]$");
        private static readonly Regex ActionForm = new Regex(@"^(\w+)\s*(?:\((.*)\))?$");

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the first non-empty value takes effect and later ones are ignored, whereas
            // Caliburn.Micro removes the earlier messages' triggers and attaches the new ones.
            if (!(d is FrameworkElement element) || string.IsNullOrWhiteSpace(e.NewValue as string) || e.OldValue != null)
                return;
            foreach (var text in ((string)e.NewValue).Split(';').Select(a => a.Trim()).Where(a => a.Length > 0))
            {
                string eventName, action;
                var longForm = LongForm.Match(text);
                if (longForm.Success)
                {
                    eventName = longForm.Groups[1].Value;
                    action = longForm.Groups[2].Value.Trim();
                }
                else
                {
                    eventName = DefaultEvent(element);
                    action = text;
                }
                var actionMatch = ActionForm.Match(action);
                if (!actionMatch.Success)
                    throw new FormatException("Cannot parse the message '" + text + "'.");
                var parameters = SplitParameters(actionMatch.Groups[2].Value);
                new ActionMessage(element, actionMatch.Groups[1].Value, parameters).AttachTo(eventName);
            }
        }

        private static string DefaultEvent(FrameworkElement element)
        {
            switch (element)
            {
                case ButtonBase _:
                case MenuItem _:
                    return "Click";
                case TextBox _:
                    return "TextChanged";
                case Selector _:
                    return "SelectionChanged";
                default:
                    return "MouseLeftButtonUp";
            }
        }

        private static string[] SplitParameters(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new string[0];
            var result = new List<string>();
            var depth = 0;
            var quoted = false;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\'')
                    quoted = !quoted;
                else if (!quoted && (c == '(' || c == '['))
                    depth++;
                else if (!quoted && (c == ')' || c == ']'))
                    depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    result.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            result.Add(text.Substring(start).Trim());
            return result.ToArray();
        }

        /// <summary>A public instance method named name that takes argumentCount arguments (the rest optional).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argumentCount)
        {
            // A method with more parameters than the message passes still matches when the extra
            // ones are optional, and the overload with the fewest parameters wins. Caliburn.Micro
            // requires an exact parameter count.
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name)
                .Where(m => m.GetParameters().Length >= argumentCount
                            && m.GetParameters().Skip(argumentCount).All(p => p.IsOptional))
                .OrderBy(m => m.GetParameters().Length)
                .FirstOrDefault();
        }

        private sealed class ActionMessage
        {
            private readonly FrameworkElement _element;
            private readonly string _methodName;
            private readonly string[] _parameters;

            public ActionMessage(FrameworkElement element, string methodName, string[] parameters)
            {
                _element = element;
                _methodName = methodName;
                _parameters = parameters;
            }

            public void AttachTo(string eventName)
            {
                var eventInfo = _element.GetType().GetEvent(eventName)
                                ?? throw new InvalidOperationException(_element.GetType().Name + " has no event " + eventName + ".");
                var handlerType = eventInfo.EventHandlerType;
                var invoke = handlerType.GetMethod("Invoke").GetParameters();
                var args = invoke.Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                var call = Expression.Call(Expression.Constant(this), typeof(ActionMessage).GetMethod(nameof(Invoke)),
                    Expression.Convert(args.Last(), typeof(object)));
                eventInfo.AddEventHandler(_element, Expression.Lambda(handlerType, call, args).Compile());
                _element.Loaded += (s, e) => BindGuard();
                if (_element.IsLoaded)
                    BindGuard();
            }

            /// <summary>
            /// The nearest cal:Action.TargetWithoutContext up the tree that has the method, else the nearest
            /// DataContext that has it, and the method.
            /// </summary>
            private (object target, MethodInfo method) FindTarget()
            {
                for (DependencyObject current = _element; current != null; current = Parent(current))
                {
                    var target = Xaml.Action.GetTargetWithoutContext(current);
                    var method = target == null ? null : FindMethod(target.GetType(), _methodName, _parameters.Length);
                    if (method != null)
                        return (target, method);
                }
                object lastContext = null;
                for (DependencyObject current = _element; current != null; current = Parent(current))
                {
                    if (current is FrameworkElement fe && fe.DataContext != null && fe.DataContext != lastContext)
                    {
                        lastContext = fe.DataContext;
                        var method = FindMethod(lastContext.GetType(), _methodName, _parameters.Length);
                        if (method != null)
                            return (lastContext, method);
                    }
                }
                return (null, null);
            }

            private static DependencyObject Parent(DependencyObject current)
            {
                return (current is Visual ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current);
            }

            private void BindGuard()
            {
                var (target, _) = FindTarget();
                // Only a bool CanM property guards here, bound when the element is or becomes
                // loaded. Caliburn.Micro also accepts a CanM method with the same parameters.
                var guard = target?.GetType().GetProperty("Can" + _methodName);
                if (guard != null && guard.PropertyType == typeof(bool) && BindingOperations.GetBindingBase(_element, UIElement.IsEnabledProperty) == null)
                    _element.SetBinding(UIElement.IsEnabledProperty, new Binding(guard.Name) { Source = target });
            }

            public void Invoke(object eventArgs)
            {
                var (target, method) = FindTarget();
                if (target == null)
                    throw new InvalidOperationException("No target found for method " + _methodName + ".");
                var context = new ActionExecutionContext { Source = _element, EventArgs = eventArgs, Target = target, Method = method };
                var parameterInfos = method.GetParameters();
                var values = new object[parameterInfos.Length];
                for (var i = 0; i < values.Length; i++)
                    values[i] = i < _parameters.Length
                        ? Coerce(Resolve(_parameters[i], context), parameterInfos[i].ParameterType)
                        : parameterInfos[i].DefaultValue;
                try
                {
                    // The return value is dropped. Caliburn.Micro runs a returned IResult or
                    // IEnumerable<IResult> as a coroutine, and runs a returned Task that way too.
                    method.Invoke(target, values);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            private static object Resolve(string parameter, ActionExecutionContext context)
            {
                switch (parameter.ToLowerInvariant())
                {
                    case "$eventargs":
                        return context.EventArgs;
                    case "$datacontext":
                        return context.Source.DataContext;
                    case "$source":
                    case "$this":
                        return context.Source;
                    case "$executioncontext":
                        return context;
                }
                if (parameter.Length >= 2 && parameter.StartsWith("'") && parameter.EndsWith("'"))
                    return parameter.Substring(1, parameter.Length - 2);
                // An unquoted word that is not a special value stays as that text. Caliburn.Micro
                // reads it as an element name and passes that element's value through a binding.
                return parameter;
            }

            private static object Coerce(object value, Type type)
            {
                if (value == null || type.IsInstanceOfType(value))
                    return value;
                var converter = TypeDescriptor.GetConverter(type);
                return converter.CanConvertFrom(value.GetType()) ? converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value) : value;
            }
        }
    }
}
