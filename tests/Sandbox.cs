/*
 * Builds a throwaway installed product and an update server for one test, and runs test code on a
 * shared Windows Forms thread. The constructor writes four builds and their update list, has
 * make-updates.py turn them into server content, and copies one build into Product (program files)
 * and Config/DiSco (user files). It then starts server.py, routes every WebRequest through it as a
 * proxy, and points the process environment, current directory and command line at the sandbox.
 * Dispose undoes the listener, directory and server, then deletes the whole tree. RunUI, WaitFor
 * and OnDialog drive forms on a single STA thread; Get, Call and Page read private form state.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Updater.Tests
{
    /// <summary>
    /// Установленный продукт во временном каталоге и сервер обновлений для него:
    /// Updater "запущен" из Product/Updater (Program\ = Product, User\ = Config/DiSco),
    /// сервер - stubs/server.py с содержимым, сделанным stubs/make-updates.py из сборок теста.
    /// </summary>
    sealed class Sandbox : IDisposable
    {
        /// <summary>
        /// Four levels up from the test output directory; scripts and the bin folder of stub
        /// commands live here.
        /// </summary>
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));

        /// <summary>
        /// A fresh folder per instance, so sandboxes never share files; Dispose deletes it
        /// recursively.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));
        public string Product { get { return Path.Combine(Root, "Product"); } }
        public string User { get { return Path.Combine(Root, "Config", "DiSco"); } }
        public string Www { get { return Path.Combine(Root, "www", "downloads"); } }
        /// <summary>
        /// Collects everything written through System.Diagnostics.Trace while this sandbox is
        /// alive, via the listener added last in the constructor.
        /// </summary>
        public readonly StringWriter Trace = new StringWriter();

        private readonly Process server;
        /// <summary>
        /// Captured at construction so Dispose can restore the working directory that the
        /// constructor replaces.
        /// </summary>
        private readonly string directory = Environment.CurrentDirectory;
        private readonly TraceListener listener;

        /// <summary>
        /// Mono runtime entry point that replaces the arguments the process reports as its command
        /// line; it is resolved from the running runtime itself.
        /// </summary>
        [DllImport("__Internal")]
        static extern int mono_runtime_set_main_args(int argc, string[] argv);

        /// <summary>
        /// Сборки 1.0.0.0 и 1.1.0.0 (Release), 1.2.0.0 (Test), 1.3.0.0 (Undesirable); установлена сборка version
        /// (null: файлы сборки 1.0.0.0 без VersionInfo.xml)
        /// </summary>
        public Sandbox(string version = "1.0.0.0", string latestVersion = "1.1.0.0")
        {
            string builds = Path.Combine(Root, "builds");
            Write(builds, "UpdateList.xml", "<UpdateList><Product Type='Пакет TorneRo' LatestVersion='" + latestVersion + "'>" +
                Assembly("1.0.0.0", "Release", "<Update Description='Первый выпуск' />", "") +
                Assembly("1.1.0.0", "Release", "<Update Description='Исправлен расчёт' />",
                    @"<Component Name='Program\Bin\Added.dll' CmdAfterAddition='echo ok &gt; {component}.log' />") +
                Assembly("1.2.0.0", "Test", "", "") + Assembly("1.3.0.0", "Undesirable", "", "") + "</Product></UpdateList>");
            // Every build gets a VersionInfo.xml under User/Updater naming its own version.
            foreach (string build in new[] { "1.0.0.0", "1.1.0.0", "1.2.0.0", "1.3.0.0" })
            {
                Write(builds, build + "/User/Updater/VersionInfo.xml", VersionInfo(build));
            }
            Write(builds, "1.0.0.0/Program/Bin/Changed.exe", "1.0");
            Write(builds, "1.0.0.0/Program/Bin/Removed.dll", "old");
            Write(builds, "1.1.0.0/Program/Bin/Changed.exe", "1.1");
            Write(builds, "1.1.0.0/Program/Bin/Added.dll", "new");
            // Waiting for the script to finish makes the www content complete before the server
            // starts serving it.
            Run("python3", Quote(Path.Combine(Stubs, "make-updates.py")) + " " + Quote(builds) + " " + Quote(Path.Combine(Root, "www"))).WaitForExit();

            Directory.CreateDirectory(Path.Combine(Product, "Updater"));
            Copy(Path.Combine(builds, version ?? "1.0.0.0", "Program"), Product);
            if (null != version)
            {
                Copy(Path.Combine(builds, version, "User"), User);
            }

            // Port 0 is passed on the command line; the server's first line of output is read
            // below as the port it uses.
            server = Run("python3", Quote(Path.Combine(Stubs, "server.py")) + " 0 " + Quote(Path.Combine(Root, "www")));
            // ReadLine blocks until the server prints that line, so the proxy is never set before
            // the server has reported its port.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.StandardOutput.ReadLine());

            // Config becomes the user configuration root, which puts the User copy at
            // Config/DiSco.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "Config"));
            // Prepending stubs/bin with a ':' separator makes its commands win over system ones of
            // the same name.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Stubs, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.CurrentDirectory = Path.Combine(Product, "Updater");
            SetCommandLine();
            listener = new TextWriterTraceListener(Trace);
            System.Diagnostics.Trace.Listeners.Add(listener);
        }

        static string Assembly(string version, string type, string updates, string components)
        {
            return string.Format("<Assembly Version='{0}' Type='{1}' Location='{0}/' Description='Сборка {0}'><UpdateList><Module Name='Core'>{2}</Module></UpdateList><ComponentList>{3}</ComponentList></Assembly>",
                version, type, updates, components);
        }

        public static string VersionInfo(string version)
        {
            return "<VersionInfo><Product Type='Пакет TorneRo' Version='" + version + "' /></VersionInfo>";
        }

        public static void Write(string root, string relativeName, string content)
        {
            string name = Path.Combine(root, relativeName);
            Directory.CreateDirectory(Path.GetDirectoryName(name));
            File.WriteAllText(name, content);
        }

        static void Copy(string from, string to)
        {
            // Recursive, so nested folders such as Program/Bin are reproduced under the target.
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                Write(to, file.Substring(from.Length + 1), File.ReadAllText(file));
            }
        }

        public string Read(string relativeName)
        {
            string name = Path.Combine(Product, relativeName);
            // Null rather than an exception lets tests assert that a file was removed.
            return File.Exists(name) ? File.ReadAllText(name) : null;
        }

        static string Quote(string text)
        {
            return "\"" + text + "\"";
        }

        static Process Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            return Process.Start(info);
        }

        /// <summary>
        /// Командная строка программы: Updater.exe из Product/Updater и аргументы
        /// </summary>
        public void SetCommandLine(params string[] arguments)
        {
            // argv[0] is the program path, so the arguments start at index 1; with no arguments
            // argv has length 1.
            string[] argv = new string[arguments.Length + 1];
            argv[0] = Path.Combine(Product, "Updater", "Updater.exe");
            arguments.CopyTo(argv, 1);
            mono_runtime_set_main_args(argv.Length, argv);
        }

        public void Dispose()
        {
            System.Diagnostics.Trace.Listeners.Remove(listener);
            Environment.CurrentDirectory = directory;
            // The server runs until killed; waiting for exit before deleting Root keeps it from
            // holding files being removed.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Work queue for the UI thread; RunUI adds to it and the static constructor's thread
        /// drains it for the life of the process.
        /// </summary>
        private static readonly BlockingCollection<Action> actions = new BlockingCollection<Action>();

        /// <summary>
        /// Один STA-поток с контекстом синхронизации Windows Forms на все тесты
        /// (в Mono контекст синхронизации отправляет сообщения в поток, где был создан впервые)
        /// </summary>
        static Sandbox()
        {
            // The synchronization context is installed before the first action runs, so every form
            // created by tests is bound to this thread.
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in actions.GetConsumingEnumerable())
                {
                    action();
                }
            });
            // As a background thread it never keeps the test process alive once tests finish.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Выполнить действие в потоке окон
        /// </summary>
        public static void RunUI(Action action)
        {
            Exception failure = null;
            var done = new ManualResetEventSlim();
            // Any exception is stored instead of thrown, so the UI thread survives and keeps
            // serving later actions.
            actions.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                done.Set();
            });
            // The caller blocks until the action finishes; after two minutes the assertion fails
            // instead of hanging the run.
            Assert.True(done.Wait(TimeSpan.FromMinutes(2)), "UI thread timed out");
            if (null != failure)
            {
                // Rethrown on the caller's thread, wrapped so the UI thread's original exception
                // and stack stay inside.
                throw new TargetInvocationException(failure);
            }
        }

        /// <summary>
        /// Обрабатывать сообщения, пока не выполнится условие (не дольше seconds)
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var stopwatch = Stopwatch.StartNew();
            // The condition is checked first, so one already true returns without pumping any
            // messages.
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "condition not met in time");
                // Pumping messages here lets form events, timers and browser loads proceed while a
                // test on the UI thread waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Когда откроется окно типа T (например, модальный диалог), выполнить с ним действие
        /// </summary>
        public static void OnDialog<T>(Action<T> action) where T : Form
        {
            // Must be set up before the code that opens the dialog, since a modal window blocks
            // the caller; the timer still ticks in the dialog's own message loop.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    // Only a visible form counts, so a form that exists but is not shown yet is
                    // skipped until a later tick.
                    if (form is T && form.Visible)
                    {
                        // Stopped before the action runs, so the action happens once even if it
                        // opens more forms of type T.
                        timer.Stop();
                        action((T)form);
                        return;
                    }
                }
            };
            timer.Start();
        }

        public static T Get<T>(object target, string field)
        {
            // Looks only at the object's runtime type, so a private field declared in a base class
            // is not found.
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string method, params object[] arguments)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        /// <summary>
        /// Текущая страница FormUpdater
        /// </summary>
        public static string Page(FormUpdater form)
        {
            // The page is read from the browser control's current text, not from any file.
            return Get<WebBrowser>(form, "webBrowser").DocumentText;
        }
    }
}
