// Stand-in for Caliburn.Micro 3 (WPF platform): what a cal:Message.Attach action receives as $executionContext.
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    public class ActionExecutionContext
    {
        /// <summary>The element the message is attached to.</summary>
        public FrameworkElement Source { get; set; }

        /// <summary>The arguments of the event that triggered the action.</summary>
        public object EventArgs { get; set; }

        /// <summary>The object whose method the action calls.</summary>
        public object Target { get; set; }

        public MethodInfo Method { get; set; }
    }
}
