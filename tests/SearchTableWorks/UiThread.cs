using System;
using System.Threading;
using System.Windows.Forms;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler recognises this attribute by its full name, so declaring it here makes module
    /// initializers usable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace GalroVex.Tests
{
    /// <summary>
    /// One thread with a message loop for the WinForms parts of the tests. Mono's WinForms hands every
    /// posted call (a BackgroundWorker's progress and completion) to the thread that made the first
    /// control of the process; that thread has to run a message loop, so it is made here, before any test.
    /// </summary>
    internal static class UiThread
    {
        private static Control _invoker;

        /// <summary>
        /// This runs when the test assembly loads, before any test.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start()
        {
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                _invoker = new Control();
                // The handle is created before ready is set, so Invoke always finds a usable
                // control.
                _invoker.CreateControl();
                ready.Set();
                // The loop runs for the whole process. IsBackground lets the process end anyway.
                Application.Run();
            }) { IsBackground = true, Name = "WinForms" };
            // WinForms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
        }

        /// <summary>Runs <paramref name="work"/> on the WinForms thread and hands back its result.</summary>
        public static T Run<T>(Func<T> work)
        {
            return (T)_invoker.Invoke(work);
        }
    }
}
