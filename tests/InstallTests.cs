/*
 * Runs full installs through FormUpdater against the sandbox's product folder and served update
 * files. Afterwards it checks the product files, the user's VersionInfo.xml and the trace. Open
 * waits until an update list is loaded and installing is possible. Click presses the install
 * button and waits for a final page. The tests cover a normal install, a damaged or missing
 * archive with a retry in the same window, cancelling a download that cannot finish, a running
 * process that holds a component, and installing an older build chosen by hand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Установка (задача 3), отмена загрузки (задача 4), процессы, держащие компоненты (задача 5),
    /// установка выбранной вручную версии (задача 6)
    /// </summary>
    public class InstallTests
    {
        /// <summary>
        /// Release is the default visibility. The wait ends only once the install button is
        /// enabled, meaning an update list was accepted.
        /// </summary>
        static FormUpdater Open(AssemblyType visible = AssemblyType.Release)
        {
            var form = new FormUpdater { AssemblyVisible = visible };
            form.Show();
            Sandbox.WaitFor(() => Install(form).Enabled);
            return form;
        }

        static Button Install(FormUpdater form)
        {
            return Sandbox.Get<Button>(form, "buttonUpdatingProcess");
        }

        /// <summary>
        /// Нажать "Установить" и дождаться итоговой страницы
        /// </summary>
        static string Click(FormUpdater form)
        {
            Install(form).PerformClick();
            // The wait keys on "Обновление " with a trailing space. That text is in both
            // "Обновление выполнено успешно" and "Обновление не выполнено", so it catches success
            // and failure alike.
            Sandbox.WaitFor(() => Sandbox.Page(form).Contains("Обновление "));
            return Sandbox.Page(form);
        }

        static string InstalledVersion(Sandbox sandbox)
        {
            // The installed version is read from the user folder, not from the product folder.
            return File.ReadAllText(Path.Combine(sandbox.User, "Updater", "VersionInfo.xml"));
        }

        [Fact]
        public void InstallReplacesRemovesAndAddsComponentsAndRunsTheirCommands()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.RunUI(() =>
                {
                    var form = Open();
                    Assert.Contains("Обновление выполнено успешно", Click(form));
                    form.Close();
                });
                // After the update, Changed.exe holds the 1.1 content and Removed.dll is gone, so
                // Read returns null. Added.dll appears, and its command wrote "ok" to a log and
                // exited with code 0.
                Assert.Equal("1.1", sandbox.Read("Bin/Changed.exe"));
                Assert.Null(sandbox.Read("Bin/Removed.dll"));
                Assert.Equal("new", sandbox.Read("Bin/Added.dll"));
                Assert.Equal("ok", sandbox.Read("Bin/Added.dll.log").Trim());
                Assert.Contains("ExitCode: 0", sandbox.Trace.ToString());
                Assert.Contains("Version='1.1.0.0'", InstalledVersion(sandbox));
                // The Output folder under Updater must not remain once the install has finished.
                Assert.False(Directory.Exists(Path.Combine(sandbox.Product, "Updater", "Output")));
            }
        }

        [Theory]
        [InlineData("bad archive")]
        [InlineData("missing archive")]
        public void FailedInstallKeepsTheOldFiles(string fault)
        {
            using (var sandbox = new Sandbox())
            {
                string archive = Path.Combine(sandbox.Www, "1.1.0.0", "Program", "Bin", "Changed.exe.gz");
                byte[] right = File.ReadAllBytes(archive);
                if ("bad archive" == fault)
                {
                    // One case writes four bytes that cannot be unpacked into a file. The other
                    // deletes the archive so its download fails.
                    File.WriteAllBytes(archive, new byte[] { 0x1F, 0x8B, 8, 0 });
                }
                else
                {
                    File.Delete(archive);
                }

                Sandbox.RunUI(() =>
                {
                    var form = Open();
                    Assert.Contains("Обновление не выполнено", Click(form));
                    // A failed install leaves every file and the recorded version at 1.0 and
                    // re-enables the button, so the same window can try again.
                    Assert.True(Install(form).Enabled);
                    Assert.Equal("1.0", sandbox.Read("Bin/Changed.exe"));
                    Assert.Equal("old", sandbox.Read("Bin/Removed.dll"));
                    Assert.Null(sandbox.Read("Bin/Added.dll"));
                    Assert.Contains("Version='1.0.0.0'", InstalledVersion(sandbox));

                    // повтор в том же окне с верным архивом
                    File.WriteAllBytes(archive, right);
                    Assert.Contains("Обновление выполнено успешно", Click(form));
                    form.Close();
                });
                Assert.Equal("1.1", sandbox.Read("Bin/Changed.exe"));
                Assert.Contains("Version='1.1.0.0'", InstalledVersion(sandbox));
            }
        }

        [Fact]
        public void CancelStopsTheDownloadAndRetryCompletes()
        {
            using (var sandbox = new Sandbox())
            {
                // загрузка второго архива (Changed.exe) не кончается, пока на его месте канал
                string archive = Path.Combine(sandbox.Www, "1.1.0.0", "Program", "Bin", "Changed.exe.gz");
                // The real archive is moved aside so that a named pipe can take its name.
                File.Move(archive, archive + ".saved");
                // WaitForExit makes sure the pipe exists before the install starts reading.
                Process.Start("mkfifo", archive).WaitForExit();
                var labels = new List<string>();

                Sandbox.RunUI(() =>
                {
                    var form = Open();
                    // Every status label text is recorded, so the retry's file counters can be
                    // checked at the end.
                    Sandbox.Get<Label>(form, "labelDownloadStatus").TextChanged += (sender, e) => labels.Add(((Label)sender).Text);
                    Install(form).PerformClick();
                    // Waiting for downloadingComponentIndexNatural to reach 1 holds the cancel
                    // until the download has moved past the first archive. While a download runs,
                    // the button reads "Отменить", so pressing it again cancels.
                    Sandbox.WaitFor(() => 1 == Sandbox.Get<int>(form, "downloadingComponentIndexNatural"));
                    Assert.Equal("Отменить", Install(form).Text);
                    Install(form).PerformClick();
                    // Cancelling ends on a page containing "остановлено пользователем", re-enables
                    // the button and leaves Changed.exe at 1.0.
                    Sandbox.WaitFor(() => Sandbox.Page(form).Contains("остановлено пользователем"));
                    Assert.True(Install(form).Enabled);
                    Assert.Equal("1.0", sandbox.Read("Bin/Changed.exe"));

                    // Deleting the pipe and restoring the archive lets the retry finish. Clearing
                    // labels keeps only the retry's counters.
                    File.Delete(archive);
                    File.Move(archive + ".saved", archive);
                    labels.Clear();
                    Assert.Contains("Обновление выполнено успешно", Click(form));
                    form.Close();
                });
                Assert.Equal("1.1", sandbox.Read("Bin/Changed.exe"));
                // повтор загружает два оставшихся архива и считает их с первого
                var counters = labels.Select(label => Regex.Match(label, @"файл (\d+) из (\d+)")).Where(m => m.Success).Select(m => m.Groups[1].Value + "/" + m.Groups[2].Value);
                // Each label that matches "файл N из M" becomes "N/M", and Distinct collapses
                // repeated updates of the same counter. The expected pair is therefore exactly two
                // steps, each out of 2.
                Assert.Equal(new[] { "1/2", "2/2" }, counters.Distinct());
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InstallWaitsForTheProcessHoldingAComponent(bool processEnds)
        {
            using (var sandbox = new Sandbox())
            {
                string changed = Path.Combine(sandbox.Product, "Bin", "Changed.exe");
                // Overwriting Changed.exe with /bin/sleep and running it creates a live process
                // whose image is the file the install must replace.
                File.Copy("/bin/sleep", changed, true);
                Process holder = Process.Start(changed, "600");
                try
                {
                    Sandbox.RunUI(() =>
                    {
                        var form = Open();
                        // The holder's path must appear in the dialog's first row. The test then
                        // either ends the holder itself or cancels the dialog.
                        Sandbox.OnDialog<FormProcessTermination>(dialog =>
                        {
                            Assert.Contains(changed, Sandbox.Get<ListView>(dialog, "listViewProcesses").Items[0].Text);
                            if (processEnds)
                            {
                                holder.Kill();
                            }
                            else
                            {
                                Sandbox.Get<Button>(dialog, "buttonCancel").PerformClick();
                            }
                        });
                        string page = Click(form);
                        // If the holder ended, the install finishes. If the dialog was cancelled,
                        // the page reports the run was interrupted by the user, and Changed.exe
                        // keeps the sleep content rather than 1.1.
                        Assert.Contains(processEnds ? "Обновление выполнено успешно" : "прерван пользователем", page);
                        form.Close();
                    });
                    Assert.Equal(processEnds, "1.1" == sandbox.Read("Bin/Changed.exe"));
                    // holder.HasExited equals processEnds, which shows that cancelling left the
                    // holder running.
                    Assert.Equal(processEnds, holder.HasExited);
                }
                finally
                {
                    if (!holder.HasExited)
                    {
                        holder.Kill();
                    }
                }
            }
        }

        [Fact]
        public void VersionChosenByHandIsInstalledEvenWhenOlder()
        {
            using (var sandbox = new Sandbox("1.1.0.0"))
            {
                // список обновлений, сохранённый прошлой загрузкой рядом с Updater.exe
                using (var packed = new GZipStream(File.OpenRead(Path.Combine(sandbox.Www, "Updater", "UpdateList.xml.gz")), CompressionMode.Decompress))
                using (var kept = File.Create(Path.Combine(sandbox.Product, "Updater", "UpdateList.xml")))
                {
                    packed.CopyTo(kept);
                }

                Sandbox.RunUI(() =>
                {
                    var form = new FormUpdater { AssemblyVisible = AssemblyType.Release };
                    form.Show();
                    Assert.Contains("не требует обновления", Sandbox.Page(form));
                    Sandbox.OnDialog<FormAssemblyVersionChoice>(dialog =>
                    {
                        Sandbox.Get<ListView>(dialog, "listViewAssemblies").Items.Cast<ListViewItem>().Single(item => "1.0.0.0" == item.Text).Selected = true;
                        Sandbox.Get<Button>(dialog, "buttonOK").PerformClick();
                    });
                    // The manual-choice menu item opens the dialog handled above. After OK, the
                    // page offers to install 1.0.0.0.
                    Sandbox.Get<ToolStripMenuItem>(form, "manualChoosingToolStripMenuItem").PerformClick();
                    Assert.Contains("Всё готово к установке версии 1.0.0.0", Sandbox.Page(form));
                    // The result page puts parts in bold, so the tags are stripped before
                    // matching.
                    Assert.Contains("Продукт 'Пакет TorneRo' обновлен до версии 1.0.0.0", Click(form).Replace("<b>", "").Replace("</b>", ""));
                    form.Close();
                });
                // Installing the older build restores its file set: Changed.exe is back to 1.0,
                // Removed.dll is back, Added.dll is gone, and VersionInfo.xml says 1.0.0.0.
                Assert.Equal("1.0", sandbox.Read("Bin/Changed.exe"));
                Assert.Equal("old", sandbox.Read("Bin/Removed.dll"));
                Assert.Null(sandbox.Read("Bin/Added.dll"));
                Assert.Contains("Version='1.0.0.0'", InstalledVersion(sandbox));
            }
        }
    }
}
