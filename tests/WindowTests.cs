using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Справка (задача 7), выход с журналом (задача 8), значок в области уведомлений (задача 9)
    /// </summary>
    public class WindowTests
    {
        static FormUpdater Open()
        {
            var form = new FormUpdater();
            form.Show();
            // Showing the form is not enough: the page loads asynchronously, so messages are
            // pumped until the browser has any text.
            Sandbox.WaitFor(() => 0 < Sandbox.Page(form).Length);
            return form;
        }

        [Theory]
        [InlineData("manualToolStripMenuItem", "Manual.html")]
        [InlineData("aboutToolStripMenuItem", "About.html")]
        public void HelpOpensItsPageOrShowsTheFailure(string item, string page)
        {
            using (var sandbox = new Sandbox("1.1.0.0"))
            {
                string file = Path.Combine(sandbox.Product, "Updater", "Manual", page);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // страница из сборки: Manual копируется рядом с Updater.exe
                File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Manual", page), file);
                Sandbox.RunUI(() =>
                {
                    var form = Open();
                    var menu = Sandbox.Get<ToolStripMenuItem>(form, item);
                    menu.PerformClick();
                    // The status page must still be shown after the click when the help file
                    // exists.
                    Assert.Contains("не требует обновления", Sandbox.Page(form));

                    // Deleting the file makes the same click fail, which must replace the page
                    // with the failure text.
                    File.Delete(file);
                    menu.PerformClick();
                    Assert.Contains("Сбой при открытии справки", Sandbox.Page(form));
                    form.Close();
                });
            }
        }

        [Theory]
        [InlineData("exitToolStripMenuItem")]
        [InlineData("closeToolStripMenuItem")]
        public void TrayRestoresTheWindowAndExitWritesTheLog(string exit)
        {
            using (var sandbox = new Sandbox("1.1.0.0"))
            {
                Sandbox.RunUI(() =>
                {
                    var form = Open();
                    form.WindowState = FormWindowState.Minimized;
                    // The private double-click handler is invoked directly by reflection, with a
                    // left button and a click count of 2.
                    Sandbox.Call(Sandbox.Get<NotifyIcon>(form, "notifyIcon"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                    Assert.Equal(FormWindowState.Normal, form.WindowState);

                    form.WindowState = FormWindowState.Minimized;
                    Sandbox.Get<ToolStripMenuItem>(form, "showToolStripMenuItem").PerformClick();
                    Assert.Equal(FormWindowState.Normal, form.WindowState);

                    Sandbox.Get<ToolStripMenuItem>(form, exit).PerformClick();
                    // Exit is not immediate, so messages are pumped until the form is disposed.
                    Sandbox.WaitFor(() => form.IsDisposed);
                });
                // Read after RunUI returns, once the exit has written the log.
                Assert.Contains("currentVersion is 1.1.0.0", File.ReadAllText(Path.Combine(sandbox.Product, "Updater", "Log.txt")));
            }
        }
    }
}
