/*
 * Starts the application. It logs, sets up rendering, and queues a status text before starting the
 * splash thread. It then loads the licence file, or creates and saves one if loading fails, and
 * records whether the licence is full or trial. Finally it hands control to a single-instance
 * application whose main form receives the command lines of later launches. Exceptions in these
 * steps are logged rather than shown.
 */
using FX64Lic;
using PeldaRix;
using PeldaRixDll;
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Linq;
using System.Windows.Forms;

namespace PeldaRix
{
    static class Program
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        private static extern bool SetProcessDPIAware();

        /// <summary>
        /// Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            TORDARIX_Utility.NextLog();

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // SetProcessDPIAware exists only from Windows major version 6 onward, so older
                // systems skip the call rather than fail to find the entry point.
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    SetProcessDPIAware();
                }
                // The splash does not exist yet, so this text is stored and applied by the splash
                // thread once the form is created.
                FX64Splasher.Status = "initializing...";
                FX64Splasher.Show(typeof(frmSplash));

                TORDARIX_Utility.Log("Start PeldaRix...");
                
                TORDARIX_Utility.Log("Is able to start...");

                // A failure to read the plot library's version only logs a note and does not stop
                // startup.
                try
                {
                    TORDARIX_Utility.Log("Plot Dll Build: " + PeldaRixVersion.PlotVersionLong);
                }
                catch
                {
                    TORDARIX_Utility.Log("Plot Dll Build not found");
                }

                FX64Lic.FX64Lic fX64Lic = null;
                try
                {
                    fX64Lic = FX64Lic.FX64Lic.LoadFromFile(TORDARIX_Utility.LicencePath);
                }
                catch (Exception ex)
                {
                    TORDARIX_Utility.Log("failed to load licence file - create new licence file. Exception: "+ex.ToString()+ ex.StackTrace);
                    // Any load failure, including a missing or corrupt file, replaces the file
                    // with a new licence built from the same module and version values that
                    // validation uses below.
                    fX64Lic = new FX64Lic.FX64Lic(2,11, TORDARIX_Utility.Language);
                    FX64Lic.FX64Lic.SaveLicenceToFile(fX64Lic, TORDARIX_Utility.LicencePath);
                }
                try
                {
                    string sLicMessage;

                    // Failed full-licence validation means trial mode, and the message explains
                    // the result in the log.
                    TORDARIX_Utility.bIsTrial = !fX64Lic.ValidateFullLicence(2, 11, out sLicMessage);

                    TORDARIX_Utility.Log("-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
                    TORDARIX_Utility.Log("PeldaRix Client 2022 Licence Check");
                    TORDARIX_Utility.Log("");
                    TORDARIX_Utility.Log("License Version: 11");
                    TORDARIX_Utility.Log("License Module: 2");
                    TORDARIX_Utility.Log("License:" + (TORDARIX_Utility.bIsTrial ? "Trial" : "Full"));
                    TORDARIX_Utility.Log("License Message:" + sLicMessage);
                    TORDARIX_Utility.Log("-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");

                    SingletonApplication app = new SingletonApplication(args);

                    // With IsSingleInstance set, a second launch hands its arguments to the
                    // running process instead of opening another main form.
                    app.Run(args);
                }
                catch (Exception ex)
                {
                    TORDARIX_Utility.Log(ex.ToString());
                    return;
                }
            }
            catch (Exception ex)
            {
                TORDARIX_Utility.Log("ApplicationLaunch (Program.cs): " + ex.ToString());
            }
        }
    }

    class SingletonApplication : WindowsFormsApplicationBase
    {
        public SingletonApplication(string[] args)
        {
            MainForm = new frmMain(args);
            this.IsSingleInstance = true;
        }

        /// <summary>
        /// Runs in the first instance for each later launch and passes that launch's arguments to
        /// the existing main form.
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            ((frmMain)this.MainForm).SetNewArgs(eventArgs.CommandLine.ToArray());
        }
    }
}
