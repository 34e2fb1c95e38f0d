// Stand-in for Caliburn.Micro 3 (core): Execute, the UI-thread helpers the ElbeBex parts call.
// Without a platform the actions run inline; Caliburn.Micro.Platform points them at the WPF dispatcher.
using System;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public static class Execute
    {
        internal static Func<bool> InDesignModeHook = () => false;
        internal static Action<Action> OnUIThreadHook = action => action();
        internal static Action<Action> BeginOnUIThreadHook = action => action();
        internal static Func<Action, Task> OnUIThreadAsyncHook = action => { action(); return Task.CompletedTask; };

        public static bool InDesignMode => InDesignModeHook();

        public static void OnUIThread(Action action) => OnUIThreadHook(action);

        public static void BeginOnUIThread(Action action) => BeginOnUIThreadHook(action);

        public static Task OnUIThreadAsync(Action action) => OnUIThreadAsyncHook(action);
    }
}
