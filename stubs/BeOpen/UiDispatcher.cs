// Stand-in for the maker's BeOpen.Front.UI.UiDispatcher: runs callbacks on one UI thread.
using System;
using System.Threading;
using System.Windows.Threading;

namespace BeOpen.Front.UI
{
    /// <summary>
    /// Runs each callback on a single STA thread with its own dispatcher loop, the thread the
    /// plug-ins' windows live on, and waits for it. Invoke(Delegate) is the form Mono's WindowsBase
    /// also has.
    /// </summary>
    public static class UiDispatcher
    {
        private static readonly Lazy<Dispatcher> _dispatcher = new Lazy<Dispatcher>(StartUiThread);

        public static void DispatcherCallback(Action action)
        {
            _dispatcher.Value.Invoke((Delegate)action);
        }

        public static T DispatcherCallback<T>(Func<T> func)
        {
            return (T)_dispatcher.Value.Invoke((Delegate)func);
        }

        private static Dispatcher StartUiThread()
        {
            Dispatcher dispatcher = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
            return dispatcher;
        }
    }
}
