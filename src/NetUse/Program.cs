/*
 * Entry point that refuses to start a second copy of the same executable file, then runs the main
 * form with visual styles enabled.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace NetUse
{
    internal static class Program
    {
        private static string AssemblyPath => Process.GetCurrentProcess().MainModule.FileName;

        [STAThread]
        private static void Main(string[] args)
        {
            // The count includes this process, so more than one match means another instance from
            // the same path is running. The path comparison ignores case.
            if (Process.GetProcessesByName("NetUse").Count(x => string.Compare(x.MainModule.FileName, AssemblyPath, true) == 0) > 1)
            {
                MessageBox.Show(Application.ProductName + " already running.");
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmAppMain());
        }
    }
}
