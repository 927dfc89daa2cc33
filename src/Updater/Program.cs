/*
 * Builds the main updater window, sets its start state and which build types it shows from the
 * command line, and then runs it. Only Release builds are visible by default. The first user
 * argument "minimize" starts it minimized, and a second argument can widen the visible build
 * types.
 */
using System;
using System.Windows.Forms;
using System.Linq;

namespace Updater
{
    static class Program
    {
        /// <summary>
        /// Main point: StartMinimized= false WindowState = FormWindowState.Normal if there is no command line arguments
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            FormUpdater updaterForm = new FormUpdater();

            updaterForm.StartMinimized = false;

            updaterForm.UpdateAvailable = false;

            updaterForm.AssemblyVisible = AssemblyType.Release;

            string[] args = Environment.GetCommandLineArgs();

            // GetCommandLineArgs puts the program path at index 0, so a count of 1 means no user
            // arguments were given.
            if (1 >= args.Count())
            {
                updaterForm.AssemblyVisible = AssemblyType.Release;
            }
            else if (2 == args.Count())
            {
                // The argument is lowercased first, so "Minimize" also matches; any other single
                // argument keeps the defaults.
                if ("minimize" == args[1].ToLower())
                {
                    updaterForm.StartMinimized = true;
                    updaterForm.WindowState = FormWindowState.Minimized;
                }
            }
            else if (3 <= args.Count())
            {
                //видимый тип сборки
                if ("minimize" == args[1].ToLower())
                {
                    updaterForm.StartMinimized = true;
                    updaterForm.WindowState = FormWindowState.Minimized;
                }

                // This match is case-sensitive, so an unmatched value such as "ShowTest" leaves
                // only Release visible.
                switch (args[2])
                {
                    case "showtest":
                        {
                            updaterForm.AssemblyVisible = AssemblyType.Release | AssemblyType.Test;
                        }
                        break;

                    case "showall":
                        {
                            updaterForm.AssemblyVisible = AssemblyType.Release | AssemblyType.Test | AssemblyType.Undesirable;
                        }
                        break;
                }
            }
            // Blocks on the form's message loop until the form closes.
            Application.Run(updaterForm);
        }
    }
}
