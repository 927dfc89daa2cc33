/*
 * Tests the updater window's startup check and the Program.Main command line against a Sandbox
 * that each test builds and disposes. Start opens a FormUpdater that shows Release builds, waits
 * for a readiness predicate supplied by the caller, captures the page text and closes the window.
 * RunMain instead calls the non-public Program.Main by reflection and closes the first FormUpdater
 * from an Application.Idle handler once its install button is enabled. Lines written to
 * sandbox.Trace show whether the update list was downloaded or reused from disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Проверка обновлений при запуске (задача 1) и командная строка (задача 2)
    /// </summary>
    public class CheckForUpdatesTests
    {
        /// <summary>
        /// The caller decides when the window is ready. It passes InstallEnabled when a list should
        /// load, or a non-empty-page check for outcome pages that never enable installing. The page
        /// is captured before Close, so it holds the finished result.
        /// </summary>
        static string Start(Func<FormUpdater, bool> ready)
        {
            string page = null;
            Sandbox.RunUI(() =>
            {
                var form = new FormUpdater { AssemblyVisible = AssemblyType.Release };
                form.Show();
                Sandbox.WaitFor(() => ready(form));
                page = Sandbox.Page(form);
                form.Close();
            });
            return page;
        }

        /// <summary>
        /// The tests treat an enabled install button as the sign that an update list was loaded and
        /// installing is possible.
        /// </summary>
        static bool InstallEnabled(FormUpdater form)
        {
            return Sandbox.Get<Button>(form, "buttonUpdatingProcess").Enabled;
        }

        [Fact]
        public void StartShowsTheNewerBuildsUpdatesAndEnablesInstall()
        {
            using (var sandbox = new Sandbox())
            {
                string page = Start(InstallEnabled);
                Assert.Contains("Список обновлений", page);
                Assert.Contains("Сборка версии 1.1.0.0", page);
                Assert.Contains("Исправлен расчёт", page);
                // The page lists only updates newer than the installed build, so text that belongs
                // to an older build must not appear.
                Assert.DoesNotContain("Первый выпуск", page);
                Assert.Contains("preparing to download update list", sandbox.Trace.ToString());

                // второй запуск берёт сохранённый список, пока его MD5 совпадает с UpdateListHash
                Start(InstallEnabled);
                Assert.Contains("has actual state", sandbox.Trace.ToString());
                // Appending one space changes the saved list's MD5, so it no longer matches
                // UpdateListHash and the next start must download again. Clearing the trace
                // afterwards means the next assertion sees only that run.
                File.AppendAllText(Path.Combine(sandbox.Product, "Updater", "UpdateList.xml"), " ");
                sandbox.Trace.GetStringBuilder().Clear();
                Assert.Contains("Сборка версии 1.1.0.0", Start(InstallEnabled));
                Assert.Contains("preparing to download update list", sandbox.Trace.ToString());
            }
        }

        [Fact]
        public void StartShowsItsOwnPageWhenNothingCanBeUpdated()
        {
            // Each block builds its own sandbox. Here version: null leaves the product without
            // version information, so collecting product data fails.
            using (new Sandbox(version: null))
            {
                Assert.Contains("Ошибка сбора информации о продукте", Start(form => 0 < Sandbox.Page(form).Length));
            }
            using (new Sandbox("1.1.0.0"))
            {
                Assert.Contains("Текущая версия продукта не требует обновления", Start(form => 0 < Sandbox.Page(form).Length));
            }
            using (var sandbox = new Sandbox())
            {
                // Without UpdateInfo.xml on the server, no information about available updates can
                // be fetched.
                File.Delete(Path.Combine(sandbox.Www, "Updater", "UpdateInfo.xml"));
                Assert.Contains("Информация о доступных обновлениях продукта 'Пакет TorneRo' не получена", Start(form => 0 < Sandbox.Page(form).Length));
            }
            using (var sandbox = new Sandbox())
            {
                // загруженный список, MD5 которого не совпадает с UpdateListHash, не принимается
                string info = Path.Combine(sandbox.Www, "Updater", "UpdateInfo.xml");
                // Prefixing the hash value with "0" makes it differ from the downloaded list's
                // MD5. The wait accepts either an enabled button or a page containing "Сбой", so
                // it ends whichever way the check goes.
                File.WriteAllText(info, File.ReadAllText(info).Replace("UpdateListHash=\"", "UpdateListHash=\"0"));
                string page = Start(form => InstallEnabled(form) || Sandbox.Page(form).Contains("Сбой"));
                Assert.Contains("Загрузка списка доступных обновлений с сервера tornero завершилась с ошибкой", page);
            }
        }

        /// <summary>
        /// Program.Main с аргументами; окно с загруженным списком обновлений закрывается, возвращаются видимые сборки
        /// </summary>
        static string RunMain(Sandbox sandbox, params string[] arguments)
        {
            string builds = null;
            // The Idle handler runs between UI messages while Main is running. Closing the form
            // there is what lets the invoked Main return to the test. builds stays null if the
            // window never reaches an enabled install button.
            EventHandler idle = (sender, e) =>
            {
                var form = Application.OpenForms.OfType<FormUpdater>().FirstOrDefault();
                if ((null != form) && InstallEnabled(form))
                {
                    builds = string.Join(" ", Sandbox.Get<ProductInfo>(form, "productInfo").Assemblies.AssemblyList.Select(a => a.AssemblyVersion).OrderBy(v => v));
                    form.Close();
                }
            };
            // The command line is set before Main runs. The Idle handler is removed in finally so
            // that it cannot act on windows opened by later tests.
            sandbox.SetCommandLine(arguments);
            Application.Idle += idle;
            try
            {
                // Main is non-public and static, so it is fetched by reflection and invoked with
                // no arguments. Its switches come from the sandbox command line instead.
                MethodInfo main = typeof(FormUpdater).Assembly.GetType("Updater.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                Sandbox.RunUI(() => main.Invoke(null, null));
            }
            finally
            {
                Application.Idle -= idle;
            }
            return builds;
        }

        [Fact]
        public void CommandLineChoosesTheVisibleBuilds()
        {
            using (var sandbox = new Sandbox())
            {
                Assert.Equal("1.0.0.0 1.1.0.0", RunMain(sandbox));
                Assert.Equal("1.0.0.0 1.1.0.0", RunMain(sandbox, "minimize"));
                Assert.Equal("1.0.0.0 1.1.0.0 1.2.0.0", RunMain(sandbox, "minimize", "showtest"));
                Assert.Equal("1.0.0.0 1.1.0.0 1.2.0.0 1.3.0.0", RunMain(sandbox, "minimize", "showall"));
            }
        }

        [Fact]
        public void MinimizeClosesAtOnceWithoutUpdate()
        {
            using (var sandbox = new Sandbox("1.1.0.0"))
            {
                Assert.Null(RunMain(sandbox, "minimize"));
                Assert.Contains("targetVersion is equal or older than currentVersion", sandbox.Trace.ToString());
            }
        }
    }
}
