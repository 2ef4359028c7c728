using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Lornevia.ApplicationManagement.LorneviaApplication
{
    /// <summary>
    /// Runs the splash form on its own thread so it keeps painting while the caller's thread is
    /// busy loading.
    /// </summary>
    public class SplashLauncher
    {
        static Thread thread = null;
        static private SplashData data;
        static private SplashForm splashForm = null;
        static private ManualResetEvent formShown = new ManualResetEvent(false);

        ////////////////////////////
        // Shows the spash screen inside a thread. 
        // you may update the progress from outside with SetProgress().
        // For correct invokation, call this method from an external thread.
        // In Control.Window Load  event this is not so good 
        public static void ShowSplashScreen(SplashData splashData)
        {
            data = splashData;
            thread = new Thread(new ThreadStart(ShowForm));
            // A background thread does not keep the process alive if the splash is never closed.
            thread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment for the form's message loop.
            thread.SetApartmentState(ApartmentState.STA);
            formShown.Reset();
            thread.Start();
            // Waits until the form has its window, so that CloseForm always finds it and hands the
            // close to the splash thread.
            formShown.WaitOne();
        }

        delegate void EmptyMethodDelegate();
        public static void CloseForm()
        {
            if (splashForm != null)
            {
                if (splashForm.InvokeRequired)
                {
                    // Queues the close onto the splash thread and returns without waiting for it.
                    splashForm.BeginInvoke(new EmptyMethodDelegate(CloseForm));
                    return;
                }
                
                splashForm.Stop();
                thread = null;
                splashForm = null;
            }
        }
        static private void ShowForm()
        {
            try
            {
                splashForm = new SplashForm(data);
                splashForm.HandleCreated += delegate { formShown.Set(); };
                // Blocks this thread in the form's own message loop until the form closes.
                Application.Run(splashForm);
            }
            catch (Exception)
            {
                formShown.Set();
            }
        }
    }
}
