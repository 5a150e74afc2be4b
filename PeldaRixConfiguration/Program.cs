using System;
using System.Windows.Forms;

namespace PeldaRixConfiguration
{
    static class Program
    {
        /// <summary>Opens the configuration dialog on the page named by the first argument.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain(args.Length > 0 ? args[0] : ""));
        }
    }
}
