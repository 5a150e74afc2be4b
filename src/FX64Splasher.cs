using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows;
using System.Drawing.Drawing2D;

namespace PeldaRix
{
    /// <summary>
    /// Enables splash information to display in a separate thread and closes
    /// from the main program by calling the Close() method. Splash strings can
    /// be set with the Status property.
    /// </summary>
    public class FX64Splasher
    {

        #region Delegate for Interface calling
        // delegates for calling interface methods
        private delegate void SplashStatusChangedHandle(String NewStatusInfo);
        private delegate void SplashVisibleChangedHandle(bool IsVisible);
        private delegate void SplashOpacityChangedHandle(double NewOpacityValue);
        private delegate void SplashNewProgressValue(int NewProgressValue);

        // used to invoke a method on the splash window (in another thread) from here
        private static SplashStatusChangedHandle SplashStatusInvoker = null;
        private static SplashNewProgressValue SplashProgressInvoker = null;
        private static SplashOpacityChangedHandle SplashOpacityInvoker = null;
        #endregion

        // reference to the splash window
        internal static System.Windows.Forms.Form oSplashDialog = null;
        // reference to an optional interface on the splash window
        private static FX64ISplashInterface oSplashInterface = null;
        // reference to the splash window thread
        private static Thread tSplashThread = null;

        // temporary splash info string
        private static string sTempStatus = String.Empty;

        #region Show Overloads

        /// <summary>
        /// Create and show the splash window thread. The form type must implement
        /// FX64ISplashInterface, which enables more control of the splash, such as
        /// the current opacity value.
        /// </summary>
        /// <param name="SplashFormType">Splash form type</param>
        public static void Show(Type SplashFormType)
        {
            // is already running?
            if (tSplashThread != null) { return; }

            // check for the existence of a SplashFormType
            if (SplashFormType == null) { throw new Exception("SplashFormType is null!"); }

            // Mono's window system belongs to the first thread that makes a window. One made here
            // first keeps it on the calling (main) thread, which a second instance's hand-off needs.
            using (Control mainThreadWindow = new Control()) { mainThreadWindow.CreateControl(); }

            // setup thread properties
            tSplashThread = new Thread(delegate () { CreateInstance(SplashFormType); RunSplash(); });
            // Background thread so a splash that is never closed does not keep the process alive
            // after Main returns.
            tSplashThread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment on the thread that runs the splash
            // message loop.
            tSplashThread.SetApartmentState(ApartmentState.STA);

            // start
            tSplashThread.Start();
        }
        #endregion

        /// <summary>
        /// Runs the splash's message loop until the splash is closed. On X11 this thread also handles
        /// the paint events of the main window, which is shown while the settings load; when the
        /// main thread paints that window at the same moment, Mono's window code throws here. The
        /// loop then goes on instead of ending the program.
        /// </summary>
        private static void RunSplash()
        {
            System.Windows.Forms.Form splash = oSplashDialog;
            while (!splash.IsDisposed)
            {
                try
                {
                    System.Windows.Forms.Application.Run(splash);
                }
                catch (InvalidOperationException) { }
                catch (NullReferenceException) { }
            }
        }

        /// <summary>
        /// Create the instance of oSplashDialog and oSplashInterface
        /// </summary>
        /// <param name="FormType">Splash form type</param>
        private static void CreateInstance(Type FormType)
        {
            // Calls the public parameterless constructor on the splash thread, so the form's
            // handle belongs to that thread and every later access must go through Invoke.
            object tmpSplashInstance = FormType.InvokeMember(null, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.CreateInstance, null, null, null);
            // The handle is made on this thread before the form is published below, so that a Status
            // call from the main thread finds InvokeRequired true and goes through Invoke.
            if (tmpSplashInstance is Control) { IntPtr splashHandle = ((Control)tmpSplashInstance).Handle; }

            oSplashDialog = tmpSplashInstance as System.Windows.Forms.Form;

            oSplashInterface = tmpSplashInstance as FX64ISplashInterface;

            if (oSplashDialog == null) { throw new Exception("Splash screen must inherit from System.Windows.Forms.Form!"); }
            if (oSplashInterface == null) { throw new Exception("Must implement interface FX64ISplashInterface"); }

            // Applies any status set before the form existed, such as "initializing..." which Main
            // sets before Show.
            if (!String.IsNullOrEmpty(sTempStatus)) { oSplashInterface.SetStatusInfo(sTempStatus); }
        }

        /// <summary>
        /// The informational string that will be displayed by this splash screen
        /// </summary>
        public static string Status
        {
            set
            {
                // splash dialog not initialized yet, store text until it is
                if (oSplashInterface == null || oSplashDialog == null) { sTempStatus = value; return; }
                // Invoke throws InvalidOperationException if the handle is not created yet or the
                // form is closing, and the update is then dropped.
                try
                {
                    // use the invoke method to call from another thread
                    oSplashDialog.Invoke((SplashStatusChangedHandle)((str) => { oSplashInterface.SetStatusInfo(str); }), value);
                }
                // the invoke method had issues
                catch (InvalidOperationException) { }
            }
        }
        public static int ProgressValue
        {
            set
            {

                // Unlike Status, a progress value set before the form exists is not kept.
                if (oSplashInterface == null || oSplashDialog == null) { return; }
                try
                {
                    // use the invoke method to call from another thread
                    oSplashDialog.Invoke((SplashNewProgressValue)((val) => { oSplashInterface.SetProgressValue(val); }), value);
                }
                // the invoke method had issues
                catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// The opacity level of the splash window
        /// </summary>
        public static double OpacityValue
        {
            get
            {
                // Throws if the splash was never shown or has already been closed, because
                // oSplashDialog is null then.
                return oSplashDialog.Opacity;
            }
            set
            {
                // ignore if the splash dialog isn't initialized and no interface
                // was specified because we can't set the opacity
                if (oSplashInterface == null || oSplashDialog == null) { return; }

                // use the invoke method to call from another thread
                oSplashDialog.Invoke((SplashOpacityChangedHandle)((val) => { oSplashInterface.SetOpacityValue(val); }), value);
                // Any opacity below 1.0 hides the form and only exactly 1.0 shows it, e.g. 0.99
                // makes it invisible. The visibility is set on the splash thread too.
                oSplashDialog.Invoke((SplashVisibleChangedHandle)((vis) => { oSplashInterface.SetFormVisibility(vis); }), value >= 1.0);
            }
        }

        /// <summary>
        /// Close the splash screen
        /// </summary>
        public static void Close()
        {
            // check if the splash is actually visible
            if (tSplashThread == null || oSplashDialog == null) { return; }
            // try to close
            try
            {
                // use the invoke member because the thread that created the form is
                // different than the current thread.
                oSplashDialog.Invoke((MethodInvoker)oSplashDialog.Close);
            }
            catch { }

            // set to null to prevent any more method calls on the object
            tSplashThread = null;
            // After this, Show still returns early because it only checks tSplashThread, which is
            // also null now, so a new splash can be started.
            oSplashDialog = null;
        }
    }
}
