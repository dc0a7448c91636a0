/*
 * Routes four sources of unhandled exceptions, WPF's dispatcher, the AppDomain, unobserved tasks
 * and the Dispatch helper, into HandleError, which breaks into an attached debugger and then logs
 * the exception.
 */
using NORRIRA.Desktop.XamarinForms;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace NORRIRA.Desktop.WPF
{
    public static class ExceptionHelper
    {
        public static void Setup(App app)
        {
            app.DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            Dispatch.UnhandledException += Dispatch_UnhandledException;
        }

        private static void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            HandleError(sender, e.Exception);

            // Marking it handled keeps the app running after an exception on the UI thread.
            e.Handled = true;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; the as-cast then passes null.
            HandleError(sender, e.ExceptionObject as Exception);
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            HandleError(sender, e.Exception);
            // Marking it observed keeps the task's exception from being escalated further.
            e.SetObserved();
        }

        private static void Dispatch_UnhandledException(object sender, Dispatch.DispatchUnhandledExceptionEventArgs e)
        {
            HandleError(sender, e.Exception);

            e.Handled = true;
        }
        private static void HandleError(object sender, Exception exception)
        {
            // Any failure while logging is swallowed, so the handler itself does not throw.
            try
            {
                if (Debugger.IsAttached) Debugger.Break();

                LogHelper.Error(exception, exception.ToString());
            }
            catch
            {
            }
        }
    }
}
