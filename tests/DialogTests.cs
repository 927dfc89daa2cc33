/*
 * Drives the two dialogs directly on the UI thread. The version-choice test fills
 * FormAssemblyVersionChoice from a hand-built ProductInfo. It uses Sandbox.OnDialog to act on the
 * modal dialog once ShowDialog shows it, and checks that the static AssemblyVersion.TargetVersion
 * changes only when OK is pressed. The termination test runs two copies of a sleep program as a
 * product component and lets FormProcessTermination find them. It then checks how the countdown
 * ends with a live owner and with none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Диалоги: выбор версии (задача 6) и завершение процессов (задача 5)
    /// </summary>
    public class DialogTests
    {
        [Fact]
        public void VersionChoiceSetsTargetVersionOnlyOnOk()
        {
            var product = new ProductInfo();
            product.Assemblies.AssemblyList.Add(new AssemblyInfo { AssemblyVersion = new Version("1.1.0.0"), Description = "Исправления" });
            product.Assemblies.AssemblyList.Add(new AssemblyInfo { AssemblyVersion = new Version("1.0.0.0"), Description = "Первый выпуск" });

            Sandbox.RunUI(() =>
            {
                // Setting ProductInformation fills the list at once, in the order the builds were
                // added. The version is the item text and the description is the second subitem.
                var dialog = new FormAssemblyVersionChoice { ProductInformation = product };
                var list = Sandbox.Get<ListView>(dialog, "listViewAssemblies");
                Assert.Equal(new[] { "1.1.0.0 Исправления", "1.0.0.0 Первый выпуск" }, list.Items.Cast<ListViewItem>().Select(item => item.Text + " " + item.SubItems[1].Text));

                // TargetVersion is static, so it is reset first to keep the Cancel check
                // independent of earlier tests.
                AssemblyVersion.TargetVersion = null;
                // The action is registered before ShowDialog blocks. It selects the older build
                // and then presses Cancel, so a selection alone must not set the version.
                Sandbox.OnDialog<FormAssemblyVersionChoice>(shown =>
                {
                    list.Items[1].Selected = true;
                    Sandbox.Get<Button>(shown, "buttonCancel").PerformClick();
                });
                Assert.Equal(DialogResult.Cancel, dialog.ShowDialog());
                Assert.Null(AssemblyVersion.TargetVersion);

                Sandbox.OnDialog<FormAssemblyVersionChoice>(shown =>
                {
                    list.Items[1].Selected = true;
                    Sandbox.Get<Button>(shown, "buttonOK").PerformClick();
                });
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Equal(new Version("1.0.0.0"), AssemblyVersion.TargetVersion);

                // Clearing the product empties the list and leaves OK disabled, since no row is
                // left to select.
                dialog.ProductInformation = null;
                Assert.Empty(list.Items);
                Assert.False(Sandbox.Get<Button>(dialog, "buttonOK").Enabled);
                dialog.Dispose();
            });
        }

        [Fact]
        public void ProcessTerminationKillsTheHolderWhenTheCountdownEnds()
        {
            using (var sandbox = new Sandbox())
            {
                string tool = Path.Combine(sandbox.Product, "Bin", "Tool.exe");
                // A copy of /bin/sleep under the product's Bin folder gives real processes whose
                // image is a product component. Each runs for 600 seconds unless killed.
                File.Copy("/bin/sleep", tool);
                Process holder = Process.Start(tool, "600");
                Process gone = Process.Start(tool, "600");
                try
                {
                    Sandbox.RunUI(() =>
                    {
                        var dialog = new FormProcessTermination { ComponentList = new List<string> { tool } };
                        // GetOwnerProcessList returns true here after finding both running copies
                        // of the listed file.
                        Assert.True(dialog.GetOwnerProcessList());
                        Assert.Equal(new[] { holder.Id, gone.Id }.OrderBy(id => id), dialog.ProcessList.Select(p => p.Id).OrderBy(id => id));

                        // процесс, завершившийся до показа диалога, в списке не показывается
                        gone.Kill();
                        // gone is killed and awaited before Show, so the dialog's list is built
                        // with holder only.
                        gone.WaitForExit();
                        dialog.Show();
                        Assert.Equal(1, Sandbox.Get<ListView>(dialog, "listViewProcesses").Items.Count);
                        // A counter of 1 makes the countdown end quickly. At the end the dialog
                        // sets DialogResult to OK, and holder exiting within five seconds confirms
                        // that the remaining owner was killed.
                        dialog.TimeoutCounter = 1;
                        Sandbox.WaitFor(() => DialogResult.OK == dialog.DialogResult);
                        dialog.Close();
                    });
                    Assert.True(holder.WaitForExit(5000));

                    // владельцы завершились сами к концу отсчёта: диалог закрывается с OK
                    Sandbox.RunUI(() =>
                    {
                        var dialog = new FormProcessTermination { ComponentList = new List<string> { tool } };
                        dialog.Show();
                        // This dialog finds no running owner, so even a zero counter ends with OK.
                        dialog.TimeoutCounter = 0;
                        Sandbox.WaitFor(() => DialogResult.OK == dialog.DialogResult);
                        dialog.Close();
                    });
                }
                finally
                {
                    // Any copy still alive, for example after a failed assertion, is killed so
                    // that no sleep process outlives the test.
                    foreach (Process process in new[] { holder, gone }.Where(p => !p.HasExited))
                    {
                        process.Kill();
                    }
                }
            }
        }
    }
}
