/*
 * Checks whether a newer build of a product exists on an update server and replaces the product's
 * files to match it, driven from a Windows Forms window. On load it reads the installed version
 * from a local VersionInfo.xml and downloads a descriptor XML. It then reuses or downloads a
 * hashed update list, and parses it into ProductInfo with per-assembly component lists. Installing
 * compares files on disk with the target assembly's components by relative name and MD5 hash, then
 * downloads the needed archives one at a time through a single shared WebClient, whose completion
 * handler starts the next download. It then validates and unpacks them, removes old files and
 * copies new ones. Fields such as currentVersion, targetVersion, productInfo, the two component
 * lists and the download counters carry state between steps, so LoadUpdater must run before
 * parsing or installing, and CollectComponentLists before DoUpdating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Updater.Properties;

namespace Updater
{
    public partial class FormUpdater : Form
    {
        /// <summary>
        /// Signature SetLabelUpdateStatus uses to post itself back through BeginInvoke when it is
        /// called off the UI thread.
        /// </summary>
        delegate void SetLabelTextDelegate(string label);

        /// <summary>
        /// Every component RelativeName starts with one of these two prefixes. USER_PATH_ALIAS maps
        /// to the DISCO_FOLDER folder under the roaming application data folder, and
        /// PROGRAM_PATH_ALIAS to the parent of the updater's startup folder. CollectComponentLists
        /// turns prefixes into absolute paths and CollectOriginalComponentList turns paths back
        /// into prefixes, both with case-sensitive comparisons, so both sides must spell them the
        /// same way.
        /// </summary>
        const string USER_PATH_ALIAS    = @"User";
        const string PROGRAM_PATH_ALIAS = @"Program";
        const string DISCO_FOLDER       = @"DiSco";
        /// <summary>
        /// Combined with DISCO_FOLDER under the application data folder, these give the path of the
        /// version file that GetProductCurrentVersion reads and RemoveComponentList refuses to
        /// delete.
        /// </summary>
        const string UPDATER_FOLDER     = @"Updater";
        const string VERSION_INFO_FILE  = @"VersionInfo.xml";

        /// <summary>
        /// Downloaded synchronously by GetProductUpdateDescriptor on every load. The Product
        /// element matching productType supplies the download roots, the update list URL, its name,
        /// hash and compression, and the latest version.
        /// </summary>
        const string updateDescriptorURL = @"http://www.tornero.example/downloads/Updater/UpdateInfo.xml";

        /// <summary>
        /// Matched against the Type attribute of Product elements in the version file, the
        /// descriptor and the update list, and also inserted into the messages shown to the user.
        /// </summary>
        private string productType          = "Пакет TorneRo";
        private string cmdAfterExecuting    = String.Empty;
        /// <summary>
        /// Set by GetProductCurrentVersion to the full path of the version file.
        /// RemoveComponentList compares each file against it so that file is kept, which works only
        /// after LoadUpdater has run.
        /// </summary>
        private string versionInfoPath      = String.Empty;

        /// <summary>
        /// Flags filter used in GetProductListFromDocument. An assembly from the update list is
        /// kept when its Type is included here or its version equals currentVersion, so the
        /// installed assembly stays available for comparison.
        /// </summary>
        public AssemblyType AssemblyVisible { get; set; }
        public string Command               { get; set; }
        /// <summary>
        /// When true, an available update is announced with a tray balloon, and FormUpdater_Load
        /// closes the form when no newer version exists.
        /// </summary>
        public bool StartMinimized          { get; set; }
        /// <summary>
        /// Set by LoadUpdater as soon as the server's latest version is newer than the installed
        /// one, even before the update list has been fetched.
        /// </summary>
        public bool UpdateAvailable         { get; set; }

        /// <summary>
        /// Version to install. LoadUpdater sets it from the descriptor's LatestVersion, and
        /// manualChoosingToolStripMenuItem_Click can replace it. It indexes productInfo.Assemblies
        /// to find the components to install.
        /// </summary>
        Version targetVersion;
        /// <summary>
        /// Installed version read from the version file. GetProductListFromDocument compares
        /// against it while filtering, so it must be set before any update list is parsed.
        /// </summary>
        Version currentVersion;
        /// <summary>
        /// productInfo comes from the parsed update list and updateDescriptor from the server
        /// descriptor. Both stay null until LoadUpdater reaches them, and later handlers use them
        /// without checking.
        /// </summary>
        ProductInfo productInfo;
        UpdateDescriptor updateDescriptor;

        /// <summary>
        /// After CollectComponentLists this holds the target assembly's components that differ from
        /// what is on disk. DoUpdating assigns each one a status, and the download chain walks it
        /// by index.
        /// </summary>
        List<ComponentInfo> targetComponentList;
        /// <summary>
        /// After CollectComponentLists this holds the files and directories found on disk that did
        /// not pair with a target component. Those listed by the current assembly carry status
        /// Removed and are the only ones RemoveComponentList deletes.
        /// </summary>
        List<ComponentInfo> currentComponentList;

        /// <summary>
        /// One MD5 provider reused by every CalculateHash call.
        /// </summary>
        MD5CryptoServiceProvider md5;
        /// <summary>
        /// A single WebClient serves the descriptor string, the update list and every component
        /// archive. DoUpdating refuses to start while it IsBusy. Each completion handler detaches
        /// itself when its work ends, so only one handler is attached to DownloadFileCompleted at a
        /// time.
        /// </summary>
        WebClient webClient;

        /// <summary>
        /// Number of file components with status Added, counted once in DoUpdating. Only the
        /// progress label uses it.
        /// </summary>
        int downloadingComponentCount;
        /// <summary>
        /// Index into targetComponentList of the archive now downloading, -1 until DoUpdating finds
        /// the first Added entry. DownloadComponent reads its paths from this index.
        /// </summary>
        int downloadingComponentIndex;
        /// <summary>
        /// Number of archives already finished. The label shows this value plus one as the ordinal
        /// of the file in progress.
        /// </summary>
        int downloadingComponentIndexNatural;
        /// <summary>
        /// Total Size of all files to download and the running Size of finished ones. Together with
        /// BytesReceived they produce the byte counts in the label.
        /// </summary>
        long downloadingComponentsSize;
        long downloadedComponentsSize;

        /// <summary>
        /// True while the chain of component downloads runs. buttonInstallUpdate_Click uses it to
        /// decide whether a click means install or cancel.
        /// </summary>
        bool processInstallation;

        /// <summary>
        /// Result of the Administrator role check in InitializeUpdater. It only decides whether the
        /// warning label is shown.
        /// </summary>
        bool administratorPresented;

        /// <summary>
        /// Dialogs are kept between uses and created again when null or disposing.
        /// </summary>
        FormProcessTermination formProcessTermination;
        FormAssemblyVersionChoice formAssemblyVersionChoice;

        /// <summary>
        /// Log buffer: a TextWriterTraceListener writes through textWriter into memoryStream, and
        /// FormUpdater_FormClosing saves the bytes to Log.txt.
        /// </summary>
        MemoryStream memoryStream;
        TextWriter textWriter;

        public FormUpdater()
        {
            if(StartMinimized)
                this.Hide();

            // InitializeComponent must run first, because InitializeUpdater sets images, label
            // text and tooltips on the controls it creates.
            InitializeComponent();
            InitializeUpdater();
        }

        /// <summary>
        /// Runs a component command through cmd.exe with no window and blocks the calling thread
        /// until it exits, copying its standard output to the console. A start failure is logged
        /// and the method returns. The exit code is only logged, so callers continue whatever the
        /// command's result.
        /// </summary>
        public void ExecuteCmd(string cmd)
        {
            Trace.WriteLine(string.Format("INFO in ExecuteCmd: try to execute command: '{0}'", cmd));
            // /C makes cmd.exe run the command and then exit. UseShellExecute must be false for
            // standard output redirection to work.
            var info = new ProcessStartInfo("cmd.exe", string.Format("/C {0}", cmd));
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;

            Process proc;
            try
            {
                proc = Process.Start(info);
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in ExecuteCmd: Process.Start failed\r\ncommand: '{0}'\r\nexception: {1}", cmd, e.Message));
                return;
            }

            // Reading all output before WaitForExit keeps the child from stalling on a full
            // redirected output pipe.
            var sOut = proc.StandardOutput;
            Console.WriteLine(sOut.ReadToEnd());
            proc.WaitForExit();

            Trace.WriteLine(string.Format("INFO in ExecuteCmd:\r\n command: '{0}'\r\n ExitCode: {1}", cmd, proc.ExitCode));
            proc.Dispose();
        }

        /// <summary>
        /// Puts the controls into the idle state, routes Trace output into an in-memory log, and
        /// checks for the Administrator role. It then logs OS and CLR versions and creates the MD5
        /// provider and the shared WebClient. Runs once from the constructor.
        /// </summary>
        private void InitializeUpdater()
        {
            ManageControlsAbility(UpdatingControlsState.None);

            pictureBoxWarning.Image = Resources.IconWarning;

            memoryStream = new MemoryStream();
            if(null != memoryStream)
            {
                try
                {
                    textWriter = new StreamWriter(memoryStream);
                }
                catch(Exception e)
                { textWriter = null; }

                if(null != textWriter)
                {
                    try
                    {
                        // From here on, every Trace.WriteLine in this class also lands in
                        // memoryStream. The StreamWriter buffers, which is why
                        // FormUpdater_FormClosing calls Trace.Flush before reading the bytes.
                        Trace.Listeners.Add(new TextWriterTraceListener(textWriter));
                    }
                    catch(Exception e) { }
                }
            }

            // A run without Administrator rights still goes on. It only shows the warning icon and
            // label, with the same tooltip text on both.
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(currentIdentity);
            administratorPresented = windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            if(!administratorPresented)
            {
                labelWarning.Text = "Утилита обновления не была запущена от имени Администратора";
                pictureBoxWarning.Visible = true;
                labelWarning.Visible = true;
                toolTip.SetToolTip(labelWarning, "Внимание: утилита обновления не была запущена от имени Администратора ОС.\r\nКопирование, удаление или изменение файлов данного ПК может привести к конфликту\r\nс действующей политикой безопаснисти ОС.\r\nРекоммендация: перезапустите утилиту обновления от имени Администратора ОС.");
                toolTip.SetToolTip(pictureBoxWarning, "Внимание: утилита обновления не была запущена от имени Администратора ОС.\r\nКопирование, удаление или изменение файлов данного ПК может привести к конфликту\r\nс действующей политикой безопаснисти ОС.\r\nРекоммендация: перезапустите утилиту обновления от имени Администратора ОС.");
            }

            try
            {
                OperatingSystem OS = Environment.OSVersion;
                Version CLR = Environment.Version;
                Trace.WriteLine(string.Format("INFO in FormUpdater: operatingSystem = '{0}', CLR = '{1}'", OS.VersionString, CLR));
            }
            catch(Exception e)
            {
                Trace.WriteLine("ERROR in FormUpdater: Environment attributes getting failed");
            }
                        
            md5 = new MD5CryptoServiceProvider();
            if(null == md5)
                Trace.WriteLine("ERROR in FormUpdater: md5 provider is not initialized");

            webClient = new WebClient();
            if(null == webClient)
            {
                Trace.WriteLine("ERROR in FormUpdater: webClient is not initialized");
                return;
            }

            // The progress handler stays attached for the form's lifetime and serves both the
            // update list download and the component downloads; completion handlers are attached
            // per operation. UTF8 decodes the descriptor text fetched by DownloadString.
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.Encoding = System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// Runs the whole check synchronously while the form loads. In a minimized start with no
        /// newer version, Close is posted with BeginInvoke so it runs after Load returns instead of
        /// inside it.
        /// </summary>
        private void FormUpdater_Load(object sender, EventArgs e)
        {
            LoadUpdater();
            if(StartMinimized && !UpdateAvailable)
                BeginInvoke(new MethodInvoker(Close));
        }

        /// <summary>
        /// Checks for an update in a fixed order and stops at the first failure, showing a message
        /// in the browser pane: installed version, network, server descriptor, latest version,
        /// comparison, then the update list. A local copy of the list is reused when its MD5
        /// matches UpdateListHash. Otherwise the list is downloaded asynchronously and
        /// webClient_DownloadUpdateListCompleted finishes the job. Both paths end in ReadyToUpdate
        /// on success.
        /// </summary>
        private void LoadUpdater()
        {
            // AddComponentList writes a file named "~" plus the updater's own file name beside the
            // running executable when an update contains the updater itself. Here its presence is
            // only logged.
            var dir = Path.GetDirectoryName(Application.ExecutablePath);
            var fileName = string.Format("~{0}", Path.GetFileName(Application.ExecutablePath));
            var fullName = string.Format(@"{0}\{1}", dir, fileName);
            if(File.Exists(fullName))
            {
                Trace.WriteLine(string.Format("WARNING in LoadUpdater: updater later version exists: {0}", fullName));
            }

            // Also fills versionInfoPath as a side effect, which RemoveComponentList relies on
            // later.
            currentVersion = GetProductCurrentVersion(productType);
            if(null == currentVersion)
            {
                Trace.WriteLine("ERROR in LoadUpdater: currentVersion is not initialized");
                ExposeErrorMessage("Ошибка сбора информации о продукте", string.Format("Информация о текущей версии продукта '{0}' не получена. Проверить наличие обновлений невозможно", productType));
                return;
            }
            Trace.WriteLine(string.Format("INFO in LoadUpdater: currentVersion is {0}", currentVersion));

            // Runs before the descriptor download so an unreachable server gives a specific
            // message rather than a generic download error.
            if(!CheckNetworkConnection())
            {
                Trace.WriteLine("ERROR in LoadUpdater: network connection is not established");
                ExposeErrorMessage("Сервер www.tornero.example недоступен", "Причинами может служить ограничение подключения к сети или временная недоступность сервера. Пожалуйста, проверьте сетевые настройки и повторите попытку проверки наличия обновлений");
                return;
            }

            updateDescriptor = GetProductUpdateDescriptor(productType);
            if(null == updateDescriptor)
            {
                Trace.WriteLine("ERROR in LoadUpdater: updateDescriptor is not initialized");
                ExposeErrorMessage("Ошибка сбора информации об обновлениях", string.Format("Информация о доступных обновлениях продукта '{0}' не получена. Проверить наличие обновлений невозможно", productType));
                return;
            }

            targetVersion = updateDescriptor.LatestVersion;
            if(null == targetVersion)
            {
                Trace.WriteLine("ERROR in LoadUpdater: targetVersion is not initialized");
                ExposeErrorMessage("Ошибка сбора информации об обновлениях", string.Format("Информация о версии обновления продукта '{0}' не получена. Проверить наличие обновлений невозможно", productType));
                return;
            }
            Trace.WriteLine(string.Format("INFO in LoadUpdater: targetVersion is {0}", targetVersion));

            // When the installed version is equal or newer, the check stops. Manual choice is
            // still enabled so another assembly version can be picked from the list.
            if(currentVersion >= targetVersion)
            {
                Trace.WriteLine("INFO in LoadUpdater: targetVersion is equal or older than currentVersion");
                ExposeMessage("Текущая версия продукта не требует обновления", string.Format("В настоящее время на сервере www.tornero.example нет обновлений продукта '{0}' для версии {1}", productType, currentVersion), Color.Green);
                manualChoosingToolStripMenuItem.Enabled = true;
                return;
            }
            UpdateAvailable = true;

            bool isUpdateListActual = false;
            // The cached list lives in the startup folder under UpdateListName. It counts as
            // current only when its hash is non-empty and equals the descriptor's UpdateListHash,
            // so any change on the server forces a new download.
            string updateListPath = string.Format(@"{0}\{1}", Application.StartupPath, updateDescriptor.UpdateListName);
            Trace.WriteLine(string.Format("INFO in LoadUpdater: updateListPath is '{0}'", updateListPath));
            if(File.Exists(updateListPath))
            {
                string existingUpdateListHash = CalculateHash(updateListPath);
                Trace.WriteLine(string.Format("INFO in LoadUpdater: hash of existing update list '{0}' is {1}", updateListPath, existingUpdateListHash));
                if(!string.IsNullOrEmpty(existingUpdateListHash) && existingUpdateListHash == updateDescriptor.UpdateListHash)
                    isUpdateListActual = true;
            }

            if(isUpdateListActual)
            {
                Trace.WriteLine(string.Format("INFO in LoadUpdater: existing update list '{0}' has actual state", updateListPath));

                // Parsing uses currentVersion and AssemblyVisible as filters, both already set at
                // this point.
                productInfo = GetProductInfo(updateListPath, productType);
                if(null == productInfo)
                {
                    Trace.WriteLine(string.Format("ERROR in LoadUpdater: product info in file '{0}' is not initialized", updateListPath));
                    ExposeErrorMessage("Ошибка сбора информации об обновлениях", string.Format("Информация о сборках продукта '{0}' не получена", productType));
                    return;
                }

                if(!ExposeProductDetails(productInfo, currentVersion, targetVersion))
                {
                    Trace.WriteLine("ERROR in LoadUpdater: ExposeProductDetailsPattern failed");
                    ExposeErrorMessage("Ошибка сбора информации об обновлениях", string.Format("Сбой при попытке отображения списка доступных обновлений продукта '{0}'", productType));
                    return;
                }

                // In a minimized start the user learns about the update from a tray balloon shown
                // for 10000 milliseconds.
                if(StartMinimized)
                {
                    notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
                    notifyIcon.BalloonTipText = "Доступны обновления комплекса Мотор-Мастер.\r\nЩелкните на эту иконку для получения информации";
                    notifyIcon.ShowBalloonTip(10000);
                }

                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
            }
            else
            {
                Trace.WriteLine("INFO in LoadUpdater: preparing to download update list");

                if(null == webClient)
                {
                    Trace.WriteLine("Error in LoadUpdater: webClient is not initialized");
                    ExposeErrorMessage("Ошибка сбора информации об обновлениях", string.Format("Сбой при попытке загрузки списка доступных обновлений продукта '{0}'", productType));
                    return;
                }

                ExposeMessage("Пожалуйста, подождите", string.Format("Загружается список доступных обновлений продукта '{0}'", productType), Color.Black);
                // The download target is named after the last segment of UpdateListHTTPURL, which
                // may differ from UpdateListName when the list is compressed. A leftover file with
                // that name is deleted first, and if the deletion fails the check stops.
                string updateListLocalName = string.Format(@"{0}\{1}", Application.StartupPath, Path.GetFileName(updateDescriptor.UpdateListHTTPURL));
                if(File.Exists(updateListLocalName))
                {
                    try
                    {
                        File.Delete(updateListLocalName);
                    }
                    catch(Exception e)
                    {
                        Trace.WriteLine(string.Format("Error in LoadUpdater: file '{0}' deleting failed", updateListLocalName));
                        ExposeErrorMessage("Ошибка сбора информации об обновлениях", string.Format("Сбой при попытке загрузки списка доступных обновлений продукта '{0}'", productType));
                        return;
                    }
                }
                // The handler detaches itself when it runs, and the catch below detaches it as
                // well. Either way it is never left attached when component downloads later use
                // the same event.
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadUpdateListCompleted);

                ReportProgress(0);
                // While the list downloads, the progress panel is shown but the button stays
                // disabled, because this download cannot be cancelled from the window.
                ManageControlsAbility(UpdatingControlsState.ProcessWithoutCancellation);

                try
                {
                    // Returns at once. The WebClient then raises DownloadProgressChanged and
                    // finally DownloadFileCompleted. An exception here covers only failures before
                    // the transfer starts, such as a malformed URL.
                    webClient.DownloadFileAsync(new Uri(updateDescriptor.UpdateListHTTPURL), updateListLocalName);
                }
                catch(Exception e)
                {
                    // Restores idle controls and detaches the handler so a later attempt starts
                    // with the event free.
                    ManageControlsAbility(UpdatingControlsState.None);
                    webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadUpdateListCompleted);
                    Trace.WriteLine(string.Format("ERROR in LoadUpdater: downloading update list from '{0}' into '{1}' failed with exception:\r\n{2}", updateDescriptor.UpdateListHTTPURL, updateListLocalName, e.Message));
                    ExposeErrorMessage("Ошибка сбора информации об обновлениях", string.Format("Сбой при попытке загрузки списка доступных обновлений продукта '{0}'", productType));
                }
            }
        }

        /// <summary>
        /// Flushes Trace so buffered text reaches memoryStream, and writes it all to Log.txt in the
        /// current working directory. It then cancels any transfer still running so it does not
        /// outlive the form.
        /// </summary>
        private void FormUpdater_FormClosing(object sender, FormClosingEventArgs e)
        {
            Trace.Flush();
            if(null != memoryStream)
                File.WriteAllBytes("Log.txt", memoryStream.ToArray());

            if((null != webClient) && (webClient.IsBusy))
                webClient.CancelAsync();
        }

        /// <summary>
        /// Decides reachability in two steps: the OS must report a usable network, and then a ping
        /// to the update host must return Success. A PingException counts as unreachable, while any
        /// other exception from Send lets the check pass.
        /// </summary>
        private bool CheckNetworkConnection()
        {
            if(!NetworkInterface.GetIsNetworkAvailable())
            {
                Trace.WriteLine("ERROR in CheckNetworkConnection: network is not available");
                return false;
            }

            Ping ping = new Ping();

            PingOptions options = new PingOptions();
            options.DontFragment = true;

            PingReply reply = null;
            try
            { reply = ping.Send("www.tornero.example"); }
            catch(PingException e)
            {
                Trace.WriteLine(string.Format("ERROR in CheckNetworkConnection: ping exception\r\n{0}", e.Message));
                return false;
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in CheckNetworkConnection: exception\r\n{0}", e.Message));
                return true;
            }
            finally
            { ping.Dispose(); }

            // Any reply status other than Success, such as a timeout, returns false, so a host
            // that does not answer pings looks unreachable.
            return (IPStatus.Success == reply.Status);
        }

        /// <summary>
        /// Starts installing the already collected targetComponentList. It validates every entry
        /// and marks it Equal when it is a directory or its archive already sits in Output with the
        /// right hash; otherwise it marks it Added. With nothing to download it installs at once.
        /// Otherwise it starts the first download and returns true, and
        /// webClient_DownloadComponentCompleted carries on from there. A false result means no
        /// download was started.
        /// </summary>
        private bool DoUpdating()
        {
            if(null == targetComponentList)
            {
                Trace.WriteLine("ERROR in DoUpdating: targetComponentList is not initialized");
                return false;
            }

            if(null == webClient)
            {
                Trace.WriteLine("ERROR in DoUpdating: webClient is not initialized");
                return false;
            }
            if(webClient.IsBusy)
            {
                Trace.WriteLine("ERROR in DoUpdating: webClient is already busy");
                return false;
            }

            bool componentListValidated = true;
            // Validation stops at the first entry with an empty RelativeName or Name, or, for
            // files, an empty ArchiveHash or Hash. Entries before it have already had their status
            // set.
            for(int i = 0; i < targetComponentList.Count; i++)
            {
                if(string.IsNullOrEmpty(targetComponentList[i].RelativeName))
                {
                    Trace.WriteLine(string.Format("ERROR in DoUpdating: Component {0} has empty relative name", i));
                    componentListValidated = false;
                    break;
                }

                if(string.IsNullOrEmpty(targetComponentList[i].Name))
                {
                    Trace.WriteLine(string.Format("ERROR in DoUpdating: Component {0} has empty full name", i));
                    componentListValidated = false;
                    break;
                }

                if(targetComponentList[i].IsDirectory)
                    targetComponentList[i].Status = ComponentStatus.Equal;
                else
                {
                    if(string.IsNullOrEmpty(targetComponentList[i].ArchiveHash))
                    {
                        Trace.WriteLine(string.Format("ERROR in DoUpdating: Component {0} has empty archive hash", i));
                        componentListValidated = false;
                        break;
                    }
                    if(string.IsNullOrEmpty(targetComponentList[i].Hash))
                    {
                        Trace.WriteLine(string.Format("ERROR in DoUpdating: Component {0} has empty hash", i));
                        componentListValidated = false;
                        break;
                    }

                    // Archives left from an earlier, interrupted run are reused: if
                    // Output\RelativeArchiveName exists and its MD5 equals ArchiveHash, the file
                    // is not fetched again. For example, three files with one surviving archive
                    // give two Added entries.
                    string archiveFullName = string.Format(@"{0}\Output\{1}", Application.StartupPath, targetComponentList[i].RelativeArchiveName);
                    if(File.Exists(archiveFullName))
                    {
                        string archiveHash = CalculateHash(archiveFullName);
                        if((null != archiveHash) && (archiveHash == targetComponentList[i].ArchiveHash))
                        {
                            targetComponentList[i].Status = ComponentStatus.Equal;
                            continue;
                        }
                    }
                    targetComponentList[i].Status = ComponentStatus.Added;
                }
            }
            if(!componentListValidated)
                return false;

            // Resets the counters shared with the progress and completion handlers, then counts
            // the entries IsComponentToBeDownloaded accepts and sums their Size. A file with Size
            // 0 still counts toward the file total but adds nothing to the byte total.
            downloadingComponentCount = 0;
            downloadingComponentIndex = -1;
            downloadingComponentsSize = 0;
            downloadingComponentIndexNatural = 0;
            downloadedComponentsSize = 0;

            for(int i = 0; i < targetComponentList.Count; i++)
            {
                if(IsComponentToBeDownloaded(targetComponentList[i]))
                {
                    downloadingComponentCount++;
                    downloadingComponentsSize += targetComponentList[i].Size;
                }
            }
            // Every archive is already present, so installation runs synchronously here without
            // touching the network.
            if(0 == downloadingComponentCount)
            {
                if(!InstallComponents(currentComponentList, targetComponentList, string.Format(@"{0}\Output", Application.StartupPath)))
                {
                    ExposeErrorMessage("Обновление не выполнено", string.Format("Загрузка обновлений продукта '<b>{0}</b>' завершилось с ошибкой", productType));
                    return false;
                }

                Trace.WriteLine("INFO in DoUpdating: updating completed successfull");
                ManageControlsAbility(UpdatingControlsState.None);
                ExposeMessage("Обновление выполнено успешно", string.Format("Продукт '<b>{0}</b>' обновлен до версии <b>{1}</b>", productType, targetVersion), Color.Green);
                return true;
            }

            // Directories were set to Equal above, so the first Added entry is always a file,
            // matching what IsComponentToBeDownloaded accepts.
            for(int i = 0; i < targetComponentList.Count; i++)
            {
                if(ComponentStatus.Added == targetComponentList[i].Status)
                {
                    downloadingComponentIndex = i;
                    break;
                }
            }
            if(!IndexInRange(downloadingComponentIndex, targetComponentList))
                return false;

            // Must be true before the download starts, so a button click during it is treated as
            // cancellation.
            processInstallation = true;

            ReportProgress(0);

            ExposeMessage("Пожалуйста, подождите", "Запущен процесс скачивания обновлений", Color.Green);

            ManageControlsAbility(UpdatingControlsState.ProcessSupportsCancellation);

            // Attached only after all checks pass, and detached again if the first request cannot
            // be started, so the handler is attached exactly while the chain runs.
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadComponentCompleted);
            if(!DownloadComponent(targetComponentList[downloadingComponentIndex]))
            {
                processInstallation = false;

                webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadComponentCompleted);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Asks the WebClient to cancel. The running transfer then completes with Cancelled set,
        /// and webClient_DownloadComponentCompleted restores the controls and detaches itself.
        /// processInstallation is cleared at once so the next click means install again.
        /// </summary>
        private void CancelUpdating()
        {
            if(null == webClient)
            {
                Trace.WriteLine("ERROR in CancelUpdating: webClient is not initialized");
                return;
            }

            webClient.CancelAsync();
            processInstallation = false;
        }

        /// <summary>
        /// Maps each window state to panel visibility, button caption, tooltip and menu
        /// availability. None disables both actions. ReadyToUpdate enables them.
        /// ProcessSupportsCancellation shows progress and turns the button into a cancel button.
        /// ProcessWithoutCancellation shows progress with the button disabled and its caption
        /// unchanged. Every state resets the status label text.
        /// </summary>
        private void ManageControlsAbility(UpdatingControlsState state)
        {
            switch(state)
            {
                case UpdatingControlsState.None :
                    panelDownloadProgress.Visible = false;
                    RestoreLabelDownloadStatus();
                    
                    buttonUpdatingProcess.Text = @"Установить";
                    toolTip.SetToolTip(buttonUpdatingProcess, @"Запустить процесс установки обновления");
                    buttonUpdatingProcess.Enabled = false;

                    installToolStripMenuItem.Enabled = false;
                    manualChoosingToolStripMenuItem.Enabled = false;
                    break;
                case UpdatingControlsState.ReadyToUpdate :
                    panelDownloadProgress.Visible = false;
                    RestoreLabelDownloadStatus();
                    
                    buttonUpdatingProcess.Text = @"Установить";
                    toolTip.SetToolTip(buttonUpdatingProcess, @"Запустить процесс установки обновления");
                    buttonUpdatingProcess.Enabled = true;

                    installToolStripMenuItem.Enabled = true;
                    manualChoosingToolStripMenuItem.Enabled = true;
                    break;
                case UpdatingControlsState.ProcessSupportsCancellation :
                    panelDownloadProgress.Visible = true;
                    RestoreLabelDownloadStatus();

                    buttonUpdatingProcess.Text = @"Отменить";
                    toolTip.SetToolTip(buttonUpdatingProcess, @"Отменить процесс установки обновления");
                    buttonUpdatingProcess.Enabled = true;

                    installToolStripMenuItem.Enabled = false;
                    manualChoosingToolStripMenuItem.Enabled = false;
                    break;
                case UpdatingControlsState.ProcessWithoutCancellation:
                    panelDownloadProgress.Visible = true;
                    RestoreLabelDownloadStatus();

                    buttonUpdatingProcess.Enabled = false;

                    installToolStripMenuItem.Enabled = false;
                    manualChoosingToolStripMenuItem.Enabled = false;
                    break;
                default:
                    break;
            }
        }

        private void RestoreLabelDownloadStatus()
        {
            labelDownloadStatus.Text = "Статус загрузки";
        }

        /// <summary>
        /// Handles progress for every file download. The bar follows the current file's percentage,
        /// while the label combines totals. For example, with sizes 100, 200 and 300, the first
        /// file done and 50 bytes of the second received, it reads file 2 of 3 and 150 bytes of
        /// 600. Before any component download the count is zero, so only the bar moves while the
        /// update list downloads.
        /// </summary>
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            
            if(downloadingComponentCount > 0)
            {
                string label = string.Format("Статус загрузки: загружается файл {0} из {1} ({2} байт из {3})", downloadingComponentIndexNatural + 1, downloadingComponentCount, downloadedComponentsSize + e.BytesReceived, downloadingComponentsSize);
                SetLabelUpdateStatus(label);
            }
        }

        /// <summary>
        /// Finishes the asynchronous branch of LoadUpdater. It detaches itself and idles the
        /// controls first, so every exit path leaves the event free and the button disabled. On
        /// success it unpacks the list if needed, checks its MD5 against UpdateListHash, parses
        /// productInfo, shows the change notes and enables installation.
        /// </summary>
        private void webClient_DownloadUpdateListCompleted(object sender, AsyncCompletedEventArgs e)
        {
            webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadUpdateListCompleted);
            ManageControlsAbility(UpdatingControlsState.None);

            if(e.Cancelled)
            {
                Trace.WriteLine("ERROR in webClient_DownloadUpdateListCompleted: download was cancelled");
                ExposeErrorMessage("Сбой при проверке наличия обновлений", "Загрузка списка доступных обновлений с сервера tornero была прервана");
            }
            else if(null != e.Error)
            {
                Trace.WriteLine(string.Format("ERROR in webClient_DownloadUpdateListCompleted: download failed in '{0}' with message '{1}'", e.Error.Source, e.Error.Message));
                ExposeErrorMessage("Сбой при проверке наличия обновлений", "Загрузка списка доступных обновлений с сервера tornero завершилась с ошибкой");
            }
            else
            {
                // The compressed name comes from the URL and the final name from UpdateListName,
                // the same names LoadUpdater used for the download target and the cache check.
                string compressedUpdateListName = string.Format(@"{0}\{1}", Application.StartupPath, Path.GetFileName(updateDescriptor.UpdateListHTTPURL));
                string updateListName = string.Format(@"{0}\{1}", Application.StartupPath, updateDescriptor.UpdateListName);

                bool updateListReady = false;
                // Zip is unpacked by DecompressComponent, which reads a GZip stream, and Rar and
                // unknown values are refused. With None the downloaded file is used as is, so the
                // hash check below finds it only when the URL's file name equals UpdateListName.
                switch(updateDescriptor.UpdateListCompressing)
                {
                    case CompressingType.Zip:
                        if(!DecompressComponent(compressedUpdateListName, updateListName))
                        {
                            Trace.WriteLine(string.Format("ERROR in webClient_DownloadUpdateListCompleted: DecompressComponent from '{0}' to '{1}' failed", compressedUpdateListName, updateListName));
                            ExposeErrorMessage("Сбой при проверке наличия обновлений", "Загрузка списка доступных обновлений с сервера tornero завершилась с ошибкой");
                            break;
                        }
                        updateListReady = true;
                        break;
                    case CompressingType.None:
                        updateListReady = true;
                        break;
                    case CompressingType.Rar:
                    default:
                        Trace.WriteLine(string.Format("ERROR in webClient_DownloadUpdateListCompleted: Unsupported compression type {0}", updateDescriptor.UpdateListCompressing));
                        ExposeErrorMessage("Сбой при проверке наличия обновлений", "Загрузка списка доступных обновлений с сервера tornero завершилась с ошибкой");
                        break;
                }
                if(!updateListReady)
                    return;

                // The hash is taken of the unpacked list, which is why it is compared with
                // UpdateListHash rather than UpdateListArchiveHash.
                string updateListHash = CalculateHash(updateListName);
                if(updateListHash != updateDescriptor.UpdateListHash)
                {
                    Trace.WriteLine(string.Format("ERROR in webClient_DownloadUpdateListCompleted: hash of update list '{0}' is '{1}' and is not equal '{2}'", updateListName, updateListHash, updateDescriptor.UpdateListHash));
                    ExposeErrorMessage("Сбой при проверке наличия обновлений", "Загрузка списка доступных обновлений с сервера tornero завершилась с ошибкой");
                    return;
                }

                // Parses the list with the same filters as the cached path in LoadUpdater, so both
                // paths produce the same productInfo.
                productInfo = GetProductInfo(updateListName, productType);
                if(null == productInfo)
                {
                    Trace.WriteLine("ERROR in webClient_DownloadUpdateListCompleted: productInfo not initialized");
                    ExposeErrorMessage("Ошибка сбора информации об обновлениях", string.Format("Информация о доступных обновлениях продукта '{0}' не получена", productType));
                    return;
                }

                if(!ExposeProductDetails(productInfo, currentVersion, targetVersion))
                {
                    Trace.WriteLine("ERROR in webClient_DownloadUpdateListCompleted: ExposeProductDetailsPattern failed");
                    ExposeErrorMessage("Сбой при проверке наличия обновлений", "Загрузка списка доступных обновлений с сервера tornero завершилась с ошибкой");
                    return;
                }

                if(StartMinimized)
                {
                    notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
                    notifyIcon.BalloonTipText = "Доступны обновления комплекса Мотор-Мастер.\r\nЩелкните на эту иконку для получения информации";
                    notifyIcon.ShowBalloonTip(10000);
                }

                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
            }
        }

        /// <summary>
        /// Runs after each component archive finishes and either starts the next download or
        /// installs. Cancellation or an error ends the chain: processInstallation is cleared, the
        /// handler detaches and the controls return to ReadyToUpdate for a retry. Archives already
        /// downloaded stay in Output, and DoUpdating skips them next time if their hashes still
        /// match.
        /// </summary>
        private void webClient_DownloadComponentCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if(e.Cancelled)
            {
                processInstallation = false;
                webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadComponentCompleted);
                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                ExposeErrorMessage("Обновление не выполнено", string.Format("Обновление продукта '<b>{0}</b>' остановлено пользователем", productType));
                return;
            }
            if(null != e.Error)
            {
                processInstallation = false;
                webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadComponentCompleted);
                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                ExposeErrorMessage("Обновление не выполнено", string.Format("Загрузка обновлений продукта '<b>{0}</b>' завершилось с ошибкой", productType));
                return;
            }

            // Credits the finished file's Size to the byte total and advances the ordinal. The
            // scan then looks forward from the current index, so earlier entries are never
            // revisited.
            downloadingComponentIndexNatural++;
            downloadedComponentsSize += targetComponentList[downloadingComponentIndex].Size;

            bool foundAny = false;
            for(int i = downloadingComponentIndex + 1; i < targetComponentList.Count; i++)
            {
                if(IsComponentToBeDownloaded(targetComponentList[i]))
                {
                    downloadingComponentIndex = i;
                    foundAny = true;
                    break;
                }
            }

            // No file is left, so the chain ends and installation runs synchronously inside this
            // handler. The handler detaches first so nothing reacts to later downloads.
            if(!foundAny)
            {
                processInstallation = false;
                webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadComponentCompleted);

                if(!InstallComponents(currentComponentList, targetComponentList, string.Format(@"{0}\Output", Application.StartupPath)))
                {
                    ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                    ExposeErrorMessage("Обновление не выполнено", string.Format("Загрузка обновлений продукта '<b>{0}</b>' завершилось с ошибкой", productType));
                    return;
                }

                Trace.WriteLine("INFO in DoUpdating: updating completed successfull");
                ManageControlsAbility(UpdatingControlsState.None);
                ExposeMessage("Обновление выполнено успешно", string.Format("Продукт '<b>{0}</b>' обновлен до версии <b>{1}</b>", productType, targetVersion), Color.Green);
                return;
            }

            if(!IndexInRange(downloadingComponentIndex, targetComponentList))
            {
                processInstallation = false;

                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                ExposeErrorMessage("Обновление не выполнено", string.Format("Загрузка обновлений продукта '<b>{0}</b>' завершилось с ошибкой", productType));
                return;
            }

            // Resets the bar for the next file, while the label keeps the running totals.
            ReportProgress(0);
            if(!DownloadComponent(targetComponentList[downloadingComponentIndex]))
            {
                processInstallation = false;

                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                ExposeErrorMessage("Обновление не выполнено", string.Format("Загрузка обновлений продукта '<b>{0}</b>' завершилось с ошибкой", productType));
                webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadComponentCompleted);
                return;
            }
        }

        /// <summary>
        /// Starts the asynchronous download of the archive at downloadingComponentIndex into Output
        /// under the startup folder, creating the target folder when needed. The argument is only
        /// checked for null; the paths come from targetComponentList at that index. The URL joins
        /// HttpRoot, the target assembly's Location and RelativeArchiveName by plain concatenation,
        /// so the data must supply the separators.
        /// </summary>
        private bool DownloadComponent(ComponentInfo componentInfo)
        {
            if(null == componentInfo)
                return false;

            string localName = string.Format(@"{0}\Output\{1}", Application.StartupPath, targetComponentList[downloadingComponentIndex].RelativeArchiveName);
            string directoryName = Path.GetDirectoryName(localName);

            string remoteName = string.Format("{0}{1}{2}", updateDescriptor.HttpRoot, productInfo.Assemblies[targetVersion].Location, targetComponentList[downloadingComponentIndex].RelativeArchiveName);

            // A failure to create the folder is only logged, and the download is still attempted.
            if(!Directory.Exists(directoryName))
            {
                try
                { Directory.CreateDirectory(directoryName); }
                catch(Exception e)
                {
                    Trace.WriteLine(string.Format("ERROR in DoUpdating: CreateDirectory failed with {0}", directoryName));
                }
            }
            try
            {
                // Returns false only when the request cannot be started. Transfer errors arrive
                // later in e.Error of the completion handler.
                webClient.DownloadFileAsync(new Uri(remoteName), localName);
            }
            catch(Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the index addresses an element of the list. For a list of 3, indexes 0 to 2
        /// pass, while -1 and 3 fail.
        /// </summary>
        private bool IndexInRange(int downloadingComponentIndex, List<ComponentInfo> targetComponentList)
        {
            if((0 > downloadingComponentIndex) || (downloadingComponentIndex >= targetComponentList.Count))
                return false;
            return true;
        }

        /// <summary>
        /// A component needs downloading only when it is a file that DoUpdating marked Added; Equal
        /// and any other status are skipped.
        /// </summary>
        private bool IsComponentToBeDownloaded(ComponentInfo componentInfo)
        {
            if(componentInfo.IsDirectory)
                return false;
            if(ComponentStatus.Added != componentInfo.Status)
                return false;
            return true;
        }

        /// <summary>
        /// The same button starts and cancels. While processInstallation is true a click cancels
        /// the download chain. Otherwise it collects the component lists, which may show the
        /// process termination dialog, and starts DoUpdating. The controls go to None first so the
        /// button cannot be clicked again while the synchronous collection runs.
        /// </summary>
        private void buttonInstallUpdate_Click(object sender, EventArgs e)
        {
            Trace.WriteLine("EVENT: InstallUpdate click");

            ManageControlsAbility(UpdatingControlsState.None);

            if(processInstallation)
            {
                Trace.WriteLine("INFO in buttonInstallUpdate_Click: Updating cancellation");
                CancelUpdating();
                return;
            }

            Trace.WriteLine("INFO in buttonInstallUpdate_Click: Updating begins");
            if(!CollectComponentLists())
            {
                Trace.WriteLine("ERROR in buttonInstallUpdate_Click: CollectComponentLists failed");

                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                ExposeErrorMessage("Обновление не выполнено", "Процесс сбора информации о компонентах обновления завершился неудачей или был прерван пользователем. Нажмите на кнопку <b>Установить</b> для повторной попытки обновления");
                return;
            }

            // DoUpdating may set the state again itself: None after an immediate install, or left
            // here while downloads run. On failure the state returns to ReadyToUpdate below.
            ReportProgress(0);
            ManageControlsAbility(UpdatingControlsState.ProcessSupportsCancellation);
            if(!DoUpdating())
            {
                Trace.WriteLine("ERROR in buttonInstallUpdate_Click: DoUpdating failed");

                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                ExposeErrorMessage("Обновление не выполнено", "Процесс обновления завершился неудачей");
            }
        }

        /// <summary>
        /// Runs before any file is replaced. It gathers .ocx, .dll and .exe files on disk, skipping
        /// directories and the updater's own executable, and lets FormProcessTermination find
        /// processes that use them. With no such modules it returns true at once. The dialog
        /// appears only when matching processes exist; anything but OK, or a failure to get the
        /// process list, returns false and stops the update.
        /// </summary>
        private bool TerminateOwnerProcesses(List<ComponentInfo> componentList)
        {
            if(null == componentList)
            {
                Trace.WriteLine("ERROR in TerminateOwnerProcesses: componentList is not initialized");
                return false;
            }

            List<string> ownerModuleList = new List<string>();
            for(int i = 0; i < componentList.Count; i++)
            {
                if(componentList[i].IsDirectory)
                    continue;

                if(string.Equals(componentList[i].Name, Application.ExecutablePath, StringComparison.OrdinalIgnoreCase))
                    continue;

                // Path.GetExtension keeps the file's own case and the comparison here is exact, so
                // only lowercase extensions are collected.
                string extension = Path.GetExtension(componentList[i].Name);
                if((".ocx" == extension) || (".dll" == extension) || (".exe" == extension))
                    ownerModuleList.Add(componentList[i].Name);
            }

            TraceStringList("INFO in TerminateOwnerProcesses: trace for executable modules list", ownerModuleList);

            if(0 == ownerModuleList.Count)
                return true;
            
            // The dialog is reused between installs and recreated only when missing or being
            // disposed.
            if((null == formProcessTermination) || formProcessTermination.Disposing)
            {
                formProcessTermination = new FormProcessTermination();
                if(null == formProcessTermination)
                {
                    Trace.WriteLine("ERROR in in TerminateOwnerProcesses: process termination form is not initialized");
                    return false;
                }
            }

            formProcessTermination.ComponentList = ownerModuleList;
            if(!formProcessTermination.GetOwnerProcessList())
            {
                Trace.WriteLine("ERROR in in TerminateOwnerProcesses: getting owner process list failed");
                return false;
            }
            if(null == formProcessTermination.ProcessList)
            {
                Trace.WriteLine("ERROR in in TerminateOwnerProcesses: process list is not initialized");
                return false;
            }

            // With no matching processes the dialog is skipped and the update continues.
            if((0 < formProcessTermination.ProcessList.Count) && (DialogResult.OK != formProcessTermination.ShowDialog()))
            {
                Trace.WriteLine("WARNING in TerminateOwnerProcesses: owner processes are not terminated");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the installed version. It loads the version file from the application data folder,
        /// takes the first Product child of the root whose Type equals productType, and parses its
        /// Version attribute with System.Version, so "1.2.3" works but "1.2-beta" yields null.
        /// Every failure is logged and returns null, which LoadUpdater reports as missing version
        /// information.
        /// </summary>
        private Version GetProductCurrentVersion(string productType)
        {
            XmlDocument versionInfoDocument = new XmlDocument();
            if(null == versionInfoDocument)
            {
                Trace.WriteLine("ERROR in GetProductCurrentVersion: versionInfoDocument is not initialized");
                return null;
            }

            // Side effect: stores the path in versionInfoPath for RemoveComponentList.
            versionInfoPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DISCO_FOLDER, UPDATER_FOLDER, VERSION_INFO_FILE);
            if(!File.Exists(versionInfoPath))
            {
                Trace.WriteLine(string.Format("ERROR in GetProductCurrentVersion: file '{0}' does not exists", versionInfoPath));
                return null;
            }

            try
            { versionInfoDocument.Load(versionInfoPath); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetProductCurrentVersion: XMLDocument loading failed for file '{0}' with exception:\r\n{1}", versionInfoPath, e.Message));
                return null;
            }
            
            XmlNode targetProductNode = null;

            XmlNodeList localProductNodeList = versionInfoDocument.DocumentElement.SelectNodes("Product");
            foreach(XmlNode localProductNode in localProductNodeList)
            {
                if((null != localProductNode.Attributes["Type"]) && (localProductNode.Attributes["Type"].Value == productType))
                {
                    targetProductNode = localProductNode;
                    break;
                }
            }
            if(null == targetProductNode)
            {
                Trace.WriteLine(string.Format("ERROR in GetProductCurrentVersion: targetProductNode in file '{0}' for '{1}' is not initialized", versionInfoPath, productType));
                return null;
            }

            if(null == targetProductNode.Attributes["Version"])
            {
                Trace.WriteLine(string.Format("ERROR in GetProductCurrentVersion: Version attribute in file '{0}' for '{1}' is not initialized", versionInfoPath, productType));
                return null;
            }

            Version productCurrentVersion = null;
            try
            { productCurrentVersion = new Version(targetProductNode.Attributes["Version"].Value); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetProductCurrentVersion: Unexpected value of version attribute '{0}' in file '{1}' for '{2}'. Exception:\r\n{3}", targetProductNode.Attributes["Version"].Value, versionInfoPath, productType, e.Message));
                return null;
            }
            return productCurrentVersion;
        }

        /// <summary>
        /// Downloads the descriptor text synchronously, loads it as XML, and builds an
        /// UpdateDescriptor from the first root child named Product whose Type matches. FtpRoot and
        /// HttpRoot fall back to the root element's attributes when the Product lacks them. The
        /// other attributes have no fallback and are left untouched when absent. Download, empty
        /// text, XML or matching failures return null.
        /// </summary>
        private UpdateDescriptor GetProductUpdateDescriptor(string productType)
        {
            if(null == webClient)
            {
                Trace.WriteLine("ERROR in GetProductUpdateDescriptor: webClient is not initialized");
                return null;
            }

            string updateDescriptorString = string.Empty;
            // Blocks the UI thread during Load until the server answers or the request fails.
            try
            { updateDescriptorString = webClient.DownloadString(updateDescriptorURL); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetProductUpdateDescriptor: DownloadString failed with '{0}'", updateDescriptorURL));
                return null;
            }
            if(string.IsNullOrEmpty(updateDescriptorString))
            {
                Trace.WriteLine(string.Format("ERROR in GetProductUpdateDescriptor: updateDescriptorString '{0}' from URL '{1}' is null or empty", updateDescriptorString, updateDescriptorURL));
                return null;
            }

            XmlDocument updateDescriptorDocument = new XmlDocument();
            if(null == updateDescriptorDocument)
            {
                Trace.WriteLine("ERROR in GetProductUpdateDescriptor: updateDescriptorDocument is not initialized");
                return null;
            }

            try
            { updateDescriptorDocument.LoadXml(updateDescriptorString); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetProductUpdateDescriptor: XMLDocument loading failed for string '{0}' with exception:\r\n{1}", updateDescriptorString, e.Message));
                return null;
            }
            
            XmlNode targetProductNode = null;
            
            // Only direct children of the root element are examined, so Product elements nested
            // deeper are ignored.
            foreach(XmlNode node in updateDescriptorDocument.DocumentElement)
            {
                if((node.Name == "Product") && (null != node.Attributes["Type"]) && (node.Attributes["Type"].Value == productType))
                {
                    targetProductNode = node;
                    break;
                }
            }
            if(null == targetProductNode)
            {
                Trace.WriteLine(string.Format("ERROR in GetProductUpdateDescriptor: targetProductNode for '{0}' is not initialized", productType));
                return null;
            }

            UpdateDescriptor currentProductUpdateDescriptor = new UpdateDescriptor(productType);

            //ftp root
            if(null != targetProductNode.Attributes["FtpRoot"])
                currentProductUpdateDescriptor.FtpRoot = targetProductNode.Attributes["FtpRoot"].Value;
            else if(null != targetProductNode.ParentNode.Attributes["FtpRoot"])
                currentProductUpdateDescriptor.FtpRoot = targetProductNode.ParentNode.Attributes["FtpRoot"].Value;

            //http root
            if(null != targetProductNode.Attributes["HttpRoot"])
                currentProductUpdateDescriptor.HttpRoot = targetProductNode.Attributes["HttpRoot"].Value;
            else if(null != targetProductNode.ParentNode.Attributes["HttpRoot"])
                currentProductUpdateDescriptor.HttpRoot = targetProductNode.ParentNode.Attributes["HttpRoot"].Value;

            if(null != targetProductNode.Attributes["UpdateListHTTPURL"])
                currentProductUpdateDescriptor.UpdateListHTTPURL = targetProductNode.Attributes["UpdateListHTTPURL"].Value;
            if(null != targetProductNode.Attributes["UpdateListName"])
                currentProductUpdateDescriptor.UpdateListName = targetProductNode.Attributes["UpdateListName"].Value;
            if(null != targetProductNode.Attributes["UpdateListArchiveHash"])
                currentProductUpdateDescriptor.UpdateListArchiveHash = targetProductNode.Attributes["UpdateListArchiveHash"].Value;
            if(null != targetProductNode.Attributes["UpdateListHash"])
                currentProductUpdateDescriptor.UpdateListHash = targetProductNode.Attributes["UpdateListHash"].Value;

            // Only the three listed spellings of each name are recognized. Any other value, such
            // as "gzip", and a missing attribute both mean None.
            if(null != targetProductNode.Attributes["UpdateListCompressing"])
            {
                switch(targetProductNode.Attributes["UpdateListCompressing"].Value)
                {
                    case "Zip" :
                    case "ZIP" :
                    case "zip" :
                        currentProductUpdateDescriptor.UpdateListCompressing = CompressingType.Zip;
                        break;
                    case "Rar" :
                    case "RAR" :
                    case "rar" :
                        currentProductUpdateDescriptor.UpdateListCompressing = CompressingType.Rar;
                        break;
                    default :
                        currentProductUpdateDescriptor.UpdateListCompressing = CompressingType.None;
                        break;
                }
            }
            else
                currentProductUpdateDescriptor.UpdateListCompressing = CompressingType.None;

            // An unparsable LatestVersion is stored as null, and LoadUpdater checks for that
            // before comparing versions.
            if(null != targetProductNode.Attributes["LatestVersion"])
            {
                try
                {
                    currentProductUpdateDescriptor.LatestVersion = new Version(targetProductNode.Attributes["LatestVersion"].Value);
                }
                catch(Exception e)
                { currentProductUpdateDescriptor.LatestVersion = null; }
            }

            TraceUpdateDescriptor(currentProductUpdateDescriptor);
            return currentProductUpdateDescriptor;
        }

        /// <summary>
        /// Loads an update list file and returns the ProductInfo whose Type equals productType. It
        /// returns null when the file is missing, is not valid XML, or has no such product. Parsing
        /// filters assemblies by currentVersion and AssemblyVisible, so the result reflects those
        /// members at the time of the call.
        /// </summary>
        private ProductInfo GetProductInfo(string updateListPath, string productType)
        {
            if(!File.Exists(updateListPath))
            {
                Trace.WriteLine(string.Format("ERROR in GetProductInfo: file '{0}' does not exist", updateListPath));
                return null;
            }

            XmlDocument updateListDocument = new XmlDocument();
            try
            { updateListDocument.Load(updateListPath); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetProductInfo: XML loading failed for '{0}' with exception:\r\n{1}", updateListPath, e.Message));
                return null;
            }

            List<ProductInfo> productInfoList = GetProductListFromDocument(updateListDocument);
            if(null == productInfoList)
            {
                Trace.WriteLine(string.Format("ERROR in GetProductInfo: product info list for '{0}' is not initialized", productType));
                return null;
            }

            ProductInfo targetProductInfo = null;
            // The first product with a matching Type wins; later duplicates are ignored.
            for(int i = 0; i < productInfoList.Count; i++)
            {
                if(productInfoList[i].Type == productType)
                {
                    targetProductInfo = productInfoList[i];
                    break;
                }
            }
            return targetProductInfo;
        }

        /// <summary>
        /// Builds one ProductInfo for each Product child of the root that has a Type attribute.
        /// Each Assembly child with Version and Location is parsed and kept when its version equals
        /// currentVersion or AssemblyVisible includes its type. Kept assemblies are tagged with the
        /// product type, the highest version among them becomes LatestVersion, and the list is
        /// sorted. With no kept assembly, LatestVersion stays 0.0.
        /// </summary>
        private List<ProductInfo> GetProductListFromDocument(XmlDocument sourceDocument)
        {
            if(null == sourceDocument)
            {
                Trace.WriteLine("ERROR in GetProductListFromXML: sourceDocument not initialized");
                return null;
            }

            List<ProductInfo> productInfoList = new List<ProductInfo>();
            XmlNodeList localProductNodeList = sourceDocument.DocumentElement.SelectNodes("Product");
            foreach(XmlNode localProductNode in localProductNodeList)
            {
                if(null != localProductNode.Attributes["Type"])
                {
                    ProductInfo localProductInfo = new ProductInfo();

                    //type
                    localProductInfo.Type = localProductNode.Attributes["Type"].Value;

                    //description
                    if(null != localProductNode.Attributes["Description"])
                        localProductInfo.Description = localProductNode.Attributes["Description"].Value;

                    //latest release
                    Version latestAssemblyVersion = new Version();

                    //release list
                    XmlNodeList assemblyNodeList = localProductNode.SelectNodes("Assembly");
                    foreach(XmlNode node in assemblyNodeList)
                    {
                        if((null != node.Attributes["Version"]) && (null != node.Attributes["Location"]))
                        {
                            AssemblyInfo assemblyInfo = GetAssemblyInfoFromXmlNode(node);
                            // For example, with currentVersion 2.1, an assembly 2.1 is kept
                            // whatever its type, while 2.2 is kept only if its Type is included in
                            // AssemblyVisible.
                            if((null != assemblyInfo) && ((currentVersion == assemblyInfo.AssemblyVersion) || (AssemblyVisible.HasFlag(assemblyInfo.Type))))
                            {
                                assemblyInfo.ProductType = localProductInfo.Type;
                                if(latestAssemblyVersion < assemblyInfo.AssemblyVersion)
                                    latestAssemblyVersion = assemblyInfo.AssemblyVersion;

                                localProductInfo.Assemblies.AssemblyList.Add(assemblyInfo);
                            }
                        }
                    }

                    localProductInfo.Assemblies.LatestVersion = latestAssemblyVersion;
                    // Sorting relies on the ordering AssemblyInfo defines; ExposeProductDetails
                    // lists assemblies in this order.
                    localProductInfo.Assemblies.AssemblyList.Sort();

                    productInfoList.Add(localProductInfo);
                }
            }

            return productInfoList;
        }

        /// <summary>
        /// Turns one Assembly element into an AssemblyInfo. It returns null when the node is not an
        /// Assembly, lacks Version or Location, or has a version that does not parse. Description
        /// and Type are optional, and a Type that Enum.TryParse cannot read leaves the default.
        /// Module entries under UpdateList become change notes, and Component entries under
        /// ComponentList become ComponentInfo objects stamped with the assembly version.
        /// </summary>
        private AssemblyInfo GetAssemblyInfoFromXmlNode(XmlNode assemblyXmlNode)
        {
            if(null == assemblyXmlNode)
            {
                Trace.WriteLine("ERROR in GetReleaseFromXML: releaseNode not initialized");
                return null;
            }

            if(assemblyXmlNode.Name != "Assembly")
            {
                Trace.WriteLine(string.Format("ERROR in GetReleaseFromXML: releaseNode has unexpected name '{0}'", assemblyXmlNode.Name));
                return null;
            }

            if(null == assemblyXmlNode.Attributes["Version"])
            {
                Trace.WriteLine("ERROR in GetReleaseFromXML: releaseNode has not Version-attribute");
                return null;
            }
            if(null == assemblyXmlNode.Attributes["Location"])
            {
                Trace.WriteLine("ERROR in GetReleaseFromXML: releaseNode has not Location-attribute");
                return null;
            }

            AssemblyInfo assemblyInfo = new AssemblyInfo();
            if(null == assemblyInfo)
            {
                Trace.WriteLine("ERROR in GetReleaseFromXML: releaseInfo not initialized");
                return null;
            }

            //Version
            string rawVersion = assemblyXmlNode.Attributes["Version"].Value;

            try
            { assemblyInfo.AssemblyVersion = new Version(rawVersion); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetReleaseFromXML: releaseVersion {0} has invalide format", rawVersion));
                return null;
            }

            //Location
            assemblyInfo.Location = assemblyXmlNode.Attributes["Location"].Value;

            //Description 
            if(null != assemblyXmlNode.Attributes["Description"])
                assemblyInfo.Description = assemblyXmlNode.Attributes["Description"].Value;

            //Type
            AssemblyType assemblyType;
            if((null != assemblyXmlNode.Attributes["Type"]) && Enum.TryParse(assemblyXmlNode.Attributes["Type"].Value, out assemblyType))
                assemblyInfo.Type = assemblyType;

            //UpdateList
            XmlNode updateDescriptionNode = assemblyXmlNode.SelectSingleNode("UpdateList");
            // Each Module needs a Name. Its Update children add their non-empty Description texts
            // in document order, and ExposeProductDetails displays them later.
            if(null != updateDescriptionNode)
            {
                XmlNodeList updateNodeList = updateDescriptionNode.SelectNodes("Module");

                foreach(XmlNode localNode in updateNodeList)
                {
                    if(null != localNode.Attributes["Name"])
                    {
                        UpdateInfo updateInfoNode = new UpdateInfo(localNode.Attributes["Name"].Value);

                        XmlNodeList localUpdateNodeList = localNode.SelectNodes("Update");
                        foreach(XmlNode descriptionNode in localUpdateNodeList)
                        {
                            if((null != descriptionNode.Attributes["Description"]) && !string.IsNullOrEmpty(descriptionNode.Attributes["Description"].Value))
                                updateInfoNode.ModuleUpdateList.Add(descriptionNode.Attributes["Description"].Value);
                        }

                        updateInfoNode.ModuleUpdateVersion = assemblyInfo.AssemblyVersion;
                        assemblyInfo.UpdateList.Add(updateInfoNode);
                    }
                }
            }

            //Component List
            XmlNode componentListNode = assemblyXmlNode.SelectSingleNode("ComponentList");
            // A component needs only Name, stored as RelativeName with its alias prefix. Hashes,
            // archive name, commands and size are optional. A Size that fails to parse becomes 0,
            // which only affects the byte counts in the progress label.
            if(null != componentListNode)
            {
                XmlNodeList componentNodeList = componentListNode.SelectNodes("Component");
                foreach(XmlNode localNode in componentNodeList)
                {
                    if(null != localNode.Attributes["Name"])
                    {
                        ComponentInfo componentInfo = new ComponentInfo();

                        //name
                        componentInfo.RelativeName = localNode.Attributes["Name"].Value;
                        //archive
                        if(null != localNode.Attributes["ArchiveName"])
                            componentInfo.RelativeArchiveName = localNode.Attributes["ArchiveName"].Value;
                        //hash
                        if(null != localNode.Attributes["Hash"])
                            componentInfo.Hash = localNode.Attributes["Hash"].Value;
                        //archive hash
                        if(null != localNode.Attributes["ArchiveHash"])
                            componentInfo.ArchiveHash = localNode.Attributes["ArchiveHash"].Value;
                        //command before addition
                        if(null != localNode.Attributes["CmdBeforeAddition"])
                            componentInfo.CmdBeforeAddition = localNode.Attributes["CmdBeforeAddition"].Value;
                        //command after addition
                        if(null != localNode.Attributes["CmdAfterAddition"])
                            componentInfo.CmdAfterAddition = localNode.Attributes["CmdAfterAddition"].Value;
                        //command before removal
                        if(null != localNode.Attributes["CmdBeforeRemove"])
                            componentInfo.CmdBeforeRemove = localNode.Attributes["CmdBeforeRemove"].Value;
                        //command after removal
                        if(null != localNode.Attributes["CmdAfterRemove"])
                            componentInfo.CmdAfterRemove = localNode.Attributes["CmdAfterRemove"].Value;
                        //file size
                        if(null != localNode.Attributes["Size"])
                        {
                            try
                            {
                                componentInfo.Size = long.Parse(localNode.Attributes["Size"].Value);
                            }
                            catch(Exception e)
                            { componentInfo.Size = 0; }
                        }
                        //release version
                        componentInfo.ComponentVersion = assemblyInfo.AssemblyVersion;

                        assemblyInfo.ComponentList.Add(componentInfo);
                    }
                }
            }
            return assemblyInfo;
        }

        /// <summary>
        /// Prepares the two lists that drive installation. It copies the target assembly's
        /// components and resolves each alias into an absolute Name, then scans the disk into
        /// currentComponentList and asks to end processes using its modules. Next it marks entries
        /// of the current assembly as Removed, and drops pairs found on both sides with the same
        /// RelativeName and Hash. Afterward, targetComponentList holds what to add and
        /// currentComponentList holds what may be removed.
        /// </summary>
        private bool CollectComponentLists()
        {
            targetComponentList = new List<ComponentInfo>(productInfo.Assemblies[targetVersion].ComponentList);
            if(null == targetComponentList)
            {
                Trace.WriteLine(string.Format("ERROR in CollectComponentLists: targetComponentList (version = {0}) is not initialized", targetVersion));
                return false;
            }

            //заготовка для использования псевдонимов "Program" и "User" вместо абсолютного пути
            for(int i = 0; i < targetComponentList.Count; i++)
            {
                // For example, with the startup folder C:\App\Updater, "Program\bin\x.dll" becomes
                // C:\App\bin\x.dll, and "User\cfg.xml" becomes the application data folder plus
                // \DiSco\cfg.xml. Any other first segment stops the collection.
                string[] splittedName = targetComponentList[i].RelativeName.Split('\\');
                if(null == splittedName)
                {
                    Trace.WriteLine(string.Format("ERROR in CollectComponentLists: splitting relative name '{0}' of component {1} failed", targetComponentList[i].RelativeName, i));
                    return false;
                }

                if(0 == splittedName.Count())
                {
                    Trace.WriteLine(string.Format("ERROR in CollectComponentLists: can not split relative name '{0}' of component {1}", targetComponentList[i].RelativeName, i));
                    return false;
                }

                if(splittedName[0] == PROGRAM_PATH_ALIAS)
                    targetComponentList[i].Name = string.Format("{0}{1}", Directory.GetParent(Application.StartupPath).FullName, targetComponentList[i].RelativeName.Substring(PROGRAM_PATH_ALIAS.Length));
                else if(splittedName[0] == USER_PATH_ALIAS)
                    targetComponentList[i].Name = string.Format(@"{0}\DiSco{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), targetComponentList[i].RelativeName.Substring(USER_PATH_ALIAS.Length));
                else
                {
                    Trace.WriteLine(string.Format("ERROR in CollectComponentLists: unexpected relative name '{0}' of component {1}", targetComponentList[i].RelativeName, i));
                    return false;
                }
            }

            TraceComponentList(string.Format("INFO in CollectComponentLists: target components list (version = {0}) before comparing", targetVersion), targetComponentList);

            // Scans the disk only after the target names are resolved, so both lists use absolute
            // Name values built from the same roots.
            currentComponentList = CollectOriginalComponentList(productInfo.Type);
            if(null == currentComponentList)
            {
                Trace.WriteLine(string.Format("ERROR in CollectComponentLists: currentComponentList of product '{0}' is not initialized", productInfo.Type));
                return false;
            }

            TraceComponentList("INFO in CollectComponentLists: original components list before comparing", currentComponentList);

            // Runs before any file is touched, so declining to close running programs ends the
            // update with nothing changed.
            if(!TerminateOwnerProcesses(currentComponentList))
            {
                Trace.WriteLine("ERROR in CollectComponentLists: TerminateOwnerProcesses failed");
                return false;
            }

            //заполняем список удаляемых компонентов
            List<ComponentInfo> removalList = productInfo.Assemblies[currentVersion].ComponentList;
            if(null == currentComponentList)
            {
                Trace.WriteLine(string.Format("ERROR in CollectComponentLists: current components list (version = {0}) is not initialized", currentVersion));
                return false;
            }

            TraceComponentList(string.Format("INFO in CollectComponentLists: current components list (version = {0}) before comparing", currentVersion), removalList);

            // Entries of the current assembly's component list, matched by RelativeName, are
            // marked Removed on the disk list and pass on their removal commands. Files on disk
            // that the current assembly does not list keep their default status, and
            // RemoveComponentList skips them.
            for(int i = 0; i < removalList.Count; i++)
            {
                for(int j = 0; j < currentComponentList.Count; j++)
                {
                    if(currentComponentList[j].RelativeName == removalList[i].RelativeName)
                    {
                        currentComponentList[j].Status = ComponentStatus.Removed;
                        currentComponentList[j].CmdBeforeRemove = removalList[i].CmdBeforeRemove;
                        currentComponentList[j].CmdAfterRemove = removalList[i].CmdAfterRemove;
                        break;
                    }
                }
            }

            // A disk entry and a target entry that agree on RelativeName and Hash need no work, so
            // both are dropped; disk entries with status Equal are never paired. After
            // RemoveAt(i), i-- makes the outer loop revisit the index that now holds the next
            // target entry. For example, targets a, b and c where only b matches leave a and c.
            for(int i = 0; i < targetComponentList.Count; i++)
            {
                for(int j = 0; j < currentComponentList.Count; j++)
                {
                    if((ComponentStatus.Equal != currentComponentList[j].Status) && (targetComponentList[i].RelativeName == currentComponentList[j].RelativeName) && (targetComponentList[i].Hash == currentComponentList[j].Hash))
                    {
                        targetComponentList.RemoveAt(i);
                        currentComponentList.RemoveAt(j);
                        i--;
                        j--;
                        break;
                    }
                }
            }

            TraceComponentList("INFO in CollectComponentLists: target components list after comparing", targetComponentList);
            TraceComponentList("INFO in CollectComponentLists: current components list after comparing", currentComponentList);

            return true;
        }

        /// <summary>
        /// Scans the program folder, the parent of the startup folder, and the DISCO_FOLDER folder
        /// under application data, both recursively. Each root and subdirectory becomes a directory
        /// entry whose Name ends in a backslash. Each file becomes a file entry hashed with MD5,
        /// except the running executable. RelativeName swaps the root for its alias, so it compares
        /// directly with names from the update list. The startup folder lies inside the program
        /// folder, so the updater's own files are included.
        /// </summary>
        private List<ComponentInfo> CollectOriginalComponentList(string productType)
        {
            string applicationPath = Directory.GetParent(Application.StartupPath).FullName;
            string userPath = string.Format(@"{0}\DiSco", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            Trace.WriteLine(string.Format("INFO in CollectOriginalComponentList: applicationPath = '{0}'; userPath = '{1}'", applicationPath, userPath));

            // The order matters for RemoveComponentList. For each root it is the root, then its
            // subdirectories, then its files, so a backward walk reaches files before the folders
            // that hold them.
            List<string> directoryList = new List<string>(){applicationPath};
            List<string> fileList = new List<string>();

            directoryList.AddRange(GetDirectoriesList(applicationPath));
            fileList.AddRange(GetFilesList(applicationPath));

            List<ComponentInfo> currentComponentList = new List<ComponentInfo>();

            for(int i = 0; i < directoryList.Count; i++)
            {
                ComponentInfo localComponentInfo = new ComponentInfo(directoryList[i]);
                // The trailing backslash makes directory names line up with directory RelativeName
                // values in the update list, for example Program\bin\.
                localComponentInfo.Name = string.Format(@"{0}\", directoryList[i]);
                localComponentInfo.RelativeName = localComponentInfo.Name.Replace(applicationPath, PROGRAM_PATH_ALIAS).Replace('/', '\\');
                currentComponentList.Add(localComponentInfo);
            }

            for(int i = 0; i < fileList.Count; i++)
            {
                ComponentInfo localComponentInfo = new ComponentInfo(fileList[i]);
                localComponentInfo.Name = fileList[i];
                localComponentInfo.RelativeName = localComponentInfo.Name.Replace(applicationPath, PROGRAM_PATH_ALIAS).Replace('/', '\\');
                // The running executable gets no hash, so it never pairs with a target entry and
                // is always treated as different.
                if(!string.Equals(localComponentInfo.Name, Application.ExecutablePath, StringComparison.OrdinalIgnoreCase))
                    localComponentInfo.Hash = CalculateHash(localComponentInfo.Name);
                currentComponentList.Add(localComponentInfo);
            }

            directoryList.Clear();
            fileList.Clear();

            directoryList.Add(userPath);
            directoryList.AddRange(GetDirectoriesList(userPath));
            fileList.AddRange(GetFilesList(userPath));

            for(int i = 0; i < directoryList.Count; i++)
            {
                ComponentInfo localComponentInfo = new ComponentInfo(directoryList[i]);
                localComponentInfo.Name = string.Format(@"{0}\", directoryList[i]);
                localComponentInfo.RelativeName = localComponentInfo.Name.Replace(userPath, USER_PATH_ALIAS).Replace('/', '\\');
                currentComponentList.Add(localComponentInfo);
            }

            for(int i = 0; i < fileList.Count; i++)
            {
                ComponentInfo localComponentInfo = new ComponentInfo(fileList[i]);
                localComponentInfo.Name = fileList[i];
                localComponentInfo.RelativeName = localComponentInfo.Name.Replace(userPath, USER_PATH_ALIAS).Replace('/', '\\');
                if(!string.Equals(localComponentInfo.Name, Application.ExecutablePath, StringComparison.OrdinalIgnoreCase))
                    localComponentInfo.Hash = CalculateHash(localComponentInfo.Name);
                currentComponentList.Add(localComponentInfo);
            }

            directoryList.Clear();
            fileList.Clear();

            return currentComponentList;
        }

        /// <summary>
        /// Returns every subdirectory below parentDirectory, without the parent itself: first its
        /// direct children, then each child's descendants in turn. A folder that cannot be
        /// enumerated contributes nothing, and the failure is logged. For example, children a and b
        /// with a\c give a, b, a\c.
        /// </summary>
        private List<string> GetDirectoriesList(string parentDirectory)
        {
            List<string> resultDirectoryList = new List<string>();

            IEnumerable<string> innerDirectories = null;
            try
            { innerDirectories = Directory.EnumerateDirectories(parentDirectory); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetDirectoriesList: EnumerateDirectories failed with '{0}'", parentDirectory));
                return resultDirectoryList;
            }
            if(null == innerDirectories)
            {
                Trace.WriteLine(string.Format("ERROR in GetDirectoriesList: innerDirectories not initialized with '{0}'", parentDirectory));
                return resultDirectoryList;
            }

            if(0 < innerDirectories.Count())
                resultDirectoryList.AddRange(innerDirectories);

            foreach(string localString in innerDirectories)
            {
                List<string> localResult = GetDirectoriesList(localString);
                if(0 < localResult.Count)
                    resultDirectoryList.AddRange(localResult);
            }
            return resultDirectoryList;
        }

        /// <summary>
        /// Returns every file below parentDirectory: its own files first, then those of each
        /// subdirectory recursively. If either enumeration fails, that folder contributes no files
        /// at all. RemoveComponentList treats a zero count as permission to delete a folder.
        /// </summary>
        private List<string> GetFilesList(string parentDirectory)
        {
            List<string> resultFileList = new List<string>();

            IEnumerable<string> innerDirectories = null;
            try
            { innerDirectories = Directory.EnumerateDirectories(parentDirectory); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetFilesList: EnumerateDirectories failed with '{0}'", parentDirectory));
                return resultFileList;
            }
            if(null == innerDirectories)
            {
                Trace.WriteLine(string.Format("ERROR in GetFilesList: innerDirectories not initialized with '{0}'", parentDirectory));
                return resultFileList;
            }

            IEnumerable<string> innerFiles = null;
            try
            { innerFiles = Directory.EnumerateFiles(parentDirectory); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in GetFilesList: EnumerateFiles failed with '{0}'", parentDirectory));
                return resultFileList;
            }
            if(null == innerFiles)
            {
                Trace.WriteLine(string.Format("ERROR in GetFilesList: innerFiles not initialized with '{0}'", parentDirectory));
                return resultFileList;
            }

            if(0 < innerFiles.Count())
                resultFileList.AddRange(innerFiles);

            foreach(string localString in innerDirectories)
            {
                List<string> localResult = GetFilesList(localString);
                if(0 < localResult.Count)
                    resultFileList.AddRange(localResult);
            }
            return resultFileList;
        }

        /// <summary>
        /// Installs in a fixed order so nothing on disk changes until all downloads are proven
        /// good. The order is archive hashes, unpacking, unpacked file hashes, removal of old
        /// components, addition of new ones, and deletion of the Output folder. A failure in the
        /// first three steps leaves the product untouched, while a failure in removal or addition
        /// may leave some files already changed. Failing to delete Output is only logged and still
        /// counts as success.
        /// </summary>
        private bool InstallComponents(List<ComponentInfo> removalList, List<ComponentInfo> additionList, string outputDirectory)
        {
            if(!ValidateDownloadedArchives(additionList, outputDirectory))
            {
                Trace.WriteLine(string.Format("ERROR in CopyComponents: archives validating failed in '{0}'", outputDirectory));
                return false;
            }

            // Unpacked files land under Output in Program\ or User\ subfolders mirroring each
            // RelativeName, beside the archives.
            if(!DecompressComponentList(additionList, outputDirectory))
            {
                Trace.WriteLine(string.Format("ERROR in CopyComponents: archives decompressing failed in '{0}'", outputDirectory));
                return false;
            }

            if(!ValidateDownloadedComponents(additionList, outputDirectory))
            {
                Trace.WriteLine(string.Format("ERROR in CopyComponents: components validating failed in '{0}'", outputDirectory));
                return false;
            }

            // Removal runs before addition, so a file present in both lists is deleted and then
            // written again from the new copy.
            if(!RemoveComponentList(removalList))
            {
                Trace.WriteLine("ERROR in CopyComponents: components removing failed");
                return false;
            }

            if(!AddComponentList(additionList, outputDirectory))
            {
                Trace.WriteLine(string.Format("ERROR in CopyComponents: components addition failed in '{0}'", outputDirectory));
                return false;
            }

            try
            { Directory.Delete(outputDirectory, true); }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in CopyComponents: Catalog '{0}' deleting failed with exception:\r\n{1}", outputDirectory, e.Message));
            }

            return true;
        }

        /// <summary>
        /// Unpacks each file component from componentRoot\RelativeArchiveName to
        /// componentRoot\RelativeName and stops at the first failure. Directory entries are
        /// skipped.
        /// </summary>
        private bool DecompressComponentList(List<ComponentInfo> componentList, string componentRoot)
        {
            if(string.IsNullOrEmpty(componentRoot))
            {
                Trace.WriteLine("ERROR in DecompressComponentList: componentRoot is empty");
                return false;
            }
            if(null == componentList)
            {
                Trace.WriteLine("ERROR in DecompressComponentList: componentList is not initialized");
                return false;
            }

            bool decompressingSucceed = true;
            for(int i = 0; i < componentList.Count; i++)
            {
                if(!componentList[i].IsDirectory)
                {
                    string compressedComponentName = string.Format(@"{0}\{1}", componentRoot, componentList[i].RelativeArchiveName);
                    string componentName = string.Format(@"{0}\{1}", componentRoot, componentList[i].RelativeName);
                    if(!DecompressComponent(compressedComponentName, componentName))
                    {
                        Trace.WriteLine(string.Format("ERROR in DecompressComponentList: decompressing from '{0}' to '{1}' failed", compressedComponentName, componentName));
                        decompressingSucceed = false;
                        break;
                    }
                }
            }
            return decompressingSucceed;
        }

        /// <summary>
        /// Deletes entries marked Removed, walking the list backward so files go before the
        /// directories that held them. Missing items, non-empty directories, the running executable
        /// and the version file are skipped and logged. CmdBeforeRemove and CmdAfterRemove run
        /// around each file deletion with {component} replaced by the quoted full Name. The first
        /// failed deletion stops the walk and returns false. An empty list counts as success.
        /// </summary>
        private bool RemoveComponentList(List<ComponentInfo> componentList)
        {
            if(null == componentList)
            {
                Trace.WriteLine("ERROR in RemoveComponentList: componentList is not initialized");
                return false;
            }
            if(0 == componentList.Count)
            {
                Trace.WriteLine("INFO in RemoveComponentList: componentList is empty");
                return true;
            }
            
            bool componentListRemoved = true;
            
            for(int i = componentList.Count - 1; i >= 0; i--)
            {
                if(ComponentStatus.Removed != componentList[i].Status)
                {
                    Trace.WriteLine(string.Format("INFO in RemoveComponentList: component '{0}' has status '{1}' and can not be removed", componentList[i].Name, componentList[i].Status));
                    continue;
                }

                if(componentList[i].IsDirectory)
                {
                    if(!Directory.Exists(componentList[i].Name))
                    {
                        Trace.WriteLine(string.Format("WARNING in RemoveComponentList: directory '{0}' does not exist and can not be removed", componentList[i].Name));
                        continue;
                    }
                    // A folder is removed only when no file remains anywhere beneath it, and
                    // Directory.Delete without recursion also needs its subfolders gone. The
                    // backward walk usually removes deeper folders first.
                    if(0 < GetFilesList(componentList[i].Name).Count)
                    {
                        Trace.WriteLine(string.Format("INFO in RemoveComponentList: directory '{0}' is not empty and can not be removed", componentList[i].Name));
                        continue;
                    }
                    try
                    { Directory.Delete(componentList[i].Name); }
                    catch(Exception e)
                    {
                        Trace.WriteLine(string.Format("ERROR in RemoveComponentList: directory '{0}' removing failed with message '{1}'", componentList[i].Name, e.Message));
                        componentListRemoved = false;
                        break;
                    }
                }
                else
                {
                    if(!File.Exists(componentList[i].Name))
                    {
                        Trace.WriteLine(string.Format("WARNING in RemoveComponentList: file '{0}' does not exist and can not be removed", componentList[i].Name));
                        continue;
                    }
                    if(string.Equals(componentList[i].Name, Application.ExecutablePath, StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.WriteLine(string.Format("INFO in RemoveComponentList: file '{0}' is current executing module and can not be removed", componentList[i].Name));
                        continue;
                    }
                    if(string.Equals(componentList[i].Name, versionInfoPath, StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.WriteLine(string.Format("INFO in RemoveComponentList: file '{0}' can not be removed", componentList[i].Name));
                        continue;
                    }

                    if(!string.IsNullOrEmpty(componentList[i].CmdBeforeRemove))
                    {
                        // For example, a CmdBeforeRemove of "regsvr32 /u /s {component}" for
                        // C:\App\x.ocx runs regsvr32 /u /s "C:\App\x.ocx". The result of the
                        // command does not affect the deletion that follows.
                        var cmdBeforeRemove = componentList[i].CmdBeforeRemove.Replace("{component}", string.Format("\"{0}\"", componentList[i].Name));
                        ExecuteCmd(cmdBeforeRemove);
                    }

                    try
                    { File.Delete(componentList[i].Name); }
                    catch(Exception e)
                    {
                        Trace.WriteLine(string.Format("ERROR in RemoveComponentList: file '{0}' removing failed with message '{1}'", componentList[i].Name, e.Message));
                        componentListRemoved = false;
                        break;
                    }

                    if (!string.IsNullOrEmpty(componentList[i].CmdAfterRemove))
                    {
                        var cmdAfterRemove = componentList[i].CmdAfterRemove.Replace("{component}", string.Format("\"{0}\"", componentList[i].Name));
                        ExecuteCmd(cmdAfterRemove);
                    }
                }
                Trace.WriteLine(string.Format("INFO in RemoveComponentList: component '{0}' successfully removed", componentList[i].Name));
            }
            return componentListRemoved;
        }

        /// <summary>
        /// Adds new components in three passes over the whole list. First every CmdBeforeAddition
        /// runs. Then directories are created and unpacked files are copied from
        /// componentRoot\RelativeName to their absolute Name; existing directories are kept and
        /// existing files are deleted first. Then every CmdAfterAddition runs. A copy or delete
        /// failure stops the second pass, but the third pass still runs for every entry and the
        /// result is false.
        /// </summary>
        private bool AddComponentList(List<ComponentInfo> componentList, string componentRoot)
        {
            if(null == componentList)
            {
                Trace.WriteLine("ERROR in AddComponentList: componentList is not initialized");
                return false;
            }

            bool componentListAdded = true;

            for(int i = 0; i < componentList.Count; i++)
            {
                if(!string.IsNullOrEmpty(componentList[i].CmdBeforeAddition))
                {
                    var cmdBeforeAddition = componentList[i].CmdBeforeAddition.Replace("{component}", string.Format("\"{0}\"", componentList[i].Name));
                    ExecuteCmd(cmdBeforeAddition);
                }
            }

            // File.Copy does not create missing folders, so a directory entry must come before the
            // files inside it in the update list.
            for(int i = 0; i < componentList.Count; i++)
            {
                if(componentList[i].IsDirectory)
                {
                    if(Directory.Exists(componentList[i].Name))
                    {
                        Trace.WriteLine(string.Format("WARNING in AddComponentList: directory '{0}' already exists", componentList[i].Name));
                        continue;
                    }

                    try
                    { Directory.CreateDirectory(componentList[i].Name); }
                    catch(Exception e)
                    {
                        Trace.WriteLine(string.Format("ERROR in AddComponentList: directory '{0}' creating failed with message '{1}'", componentList[i].Name, e.Message));
                        componentListAdded = false;
                        break;
                    }
                }
                else
                {
                    // The running executable cannot be overwritten, so its new version is copied
                    // next to it as "~" plus its file name, replacing any older such copy. For
                    // example, Updater.exe receives ~Updater.exe. LoadUpdater logs the presence of
                    // this file on the next start.
                    if(string.Equals(componentList[i].Name, Application.ExecutablePath, StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.WriteLine(string.Format("INFO in AddComponentList: File '{0}' is current executing module", componentList[i].Name));

                        var path = Path.GetDirectoryName(componentList[i].Name);
                        var file = string.Format("~{0}", Path.GetFileName(componentList[i].Name));
                        var full = string.Format(@"{0}\{1}", path, file);
                        if (File.Exists(full))
                        {
                            Trace.WriteLine(string.Format("WARNING in AddComponentList: file '{0}' already exists", full));
                            try { File.Delete(full); }
                            catch (Exception e)
                            {
                                Trace.WriteLine(string.Format("ERROR in AddComponentList: file '{0}' removing failed with message '{1}'", full, e.Message));
                                componentListAdded = false;
                                break;
                            }
                        }

                        var source = string.Format(@"{0}\{1}", componentRoot, componentList[i].RelativeName);
                        try { File.Copy(source, full); }
                        catch (Exception e)
                        {
                            Trace.WriteLine(string.Format("ERROR in AddComponentList: file '{0}' copying failed to '{1}' with message '{2}'", source, full, e.Message));
                            componentListAdded = false;
                            break;
                        }
                        Trace.WriteLine(string.Format("INFO in AddComponentList: component '{0}' successfully added", full));
                        continue;
                    }
                    else
                    {
                        if(File.Exists(componentList[i].Name))
                        {
                            Trace.WriteLine(string.Format("WARNING in AddComponentList: file '{0}' already exists", componentList[i].Name));
                            try
                            { File.Delete(componentList[i].Name); }
                            catch(Exception e)
                            {
                                Trace.WriteLine(string.Format("ERROR in AddComponentList: file '{0}' removing failed with message '{1}'", componentList[i].Name, e.Message));
                                componentListAdded = false;
                                break;
                            }
                        }

                        string sourceFile = string.Format(@"{0}\{1}", componentRoot, componentList[i].RelativeName);
                        try
                        { File.Copy(sourceFile, componentList[i].Name); }
                        catch(Exception e)
                        {
                            Trace.WriteLine(string.Format("ERROR in AddComponentList: file '{0}' copying failed to '{1}' with message '{2}'", sourceFile, componentList[i].Name, e.Message));
                            componentListAdded = false;
                            break;
                        }
                    }
                }
                Trace.WriteLine(string.Format("INFO in AddComponentList: component '{0}' successfully added", componentList[i].Name));
            }

            for(int i = 0; i < componentList.Count; i++)
            {
                if(!string.IsNullOrEmpty(componentList[i].CmdAfterAddition))
                {
                    var cmdAfterAddition = componentList[i].CmdAfterAddition.Replace("{component}", string.Format("\"{0}\"", componentList[i].Name));
                    ExecuteCmd(cmdAfterAddition);
                }
            }

            return componentListAdded;
        }

        /// <summary>
        /// Checks that every unpacked file exists under validationRoot at its RelativeName and that
        /// its MD5 text equals Hash, stopping at the first mismatch. Directory entries are not
        /// checked. CalculateHash returns uppercase hex and the comparison is exact, so hashes in
        /// the update list must be uppercase as well.
        /// </summary>
        private bool ValidateDownloadedComponents(List<ComponentInfo> validationList, string validationRoot)
        {
            if(string.IsNullOrEmpty(validationRoot))
            {
                Trace.WriteLine("ERROR in ValidateDownloadedComponents: validationRoot is empty");
                return false;
            }
            if(null == validationList)
            {
                Trace.WriteLine("ERROR in ValidateDownloadedComponents: validationList is not initialized");
                return false;
            }

            bool componentsValidated = true;
            for(int i = 0; i < validationList.Count; i++)
            {
                if(!validationList[i].IsDirectory)
                {
                    string downloadedComponentFullName = string.Format(@"{0}\{1}", validationRoot, validationList[i].RelativeName);
                    if(!File.Exists(downloadedComponentFullName))
                    {
                        Trace.WriteLine(string.Format("ERROR in ValidateDownloadedComponents: file '{0}' does not exist", downloadedComponentFullName));
                        componentsValidated = false;
                        break;
                    }

                    string downloadedComponentHash = CalculateHash(downloadedComponentFullName);
                    if(null == downloadedComponentHash)
                    {
                        Trace.WriteLine(string.Format("ERROR in ValidateDownloadedComponents: hash of file '{0}' is not initialized", downloadedComponentFullName));
                        componentsValidated = false;
                        break;
                    }

                    if(downloadedComponentHash != validationList[i].Hash)
                    {
                        Trace.WriteLine(string.Format("ERROR in ValidateDownloadedComponents: hash of file '{0}' is '{1}' and is not equal '{2}'", downloadedComponentFullName, downloadedComponentHash, validationList[i].Hash));
                        componentsValidated = false;
                        break;
                    }
                }
            }
            if(componentsValidated)
                Trace.WriteLine(string.Format("INFO in ValidateDownloadedComponents: {0} components successfully validated", validationList.Count));
            return componentsValidated;
        }

        /// <summary>
        /// Same check as ValidateDownloadedComponents, applied to the downloaded archives at
        /// RelativeArchiveName against ArchiveHash. It runs first in InstallComponents, before
        /// anything is unpacked.
        /// </summary>
        private bool ValidateDownloadedArchives(List<ComponentInfo> validationList, string validationRoot)
        {
            if(string.IsNullOrEmpty(validationRoot))
            {
                Trace.WriteLine("ERROR in ValidateDownloadedArchives: validationRoot is empty");
                return false;
            }
            if(null == validationList)
            {
                Trace.WriteLine("ERROR in ValidateDownloadedArchives: validationList is not initialized");
                return false;
            }

            bool componentsValidated = true;
            for(int i = 0; i < validationList.Count; i++)
            {
                if(!validationList[i].IsDirectory)
                {
                    string downloadedComponentFullName = string.Format(@"{0}\{1}", validationRoot, validationList[i].RelativeArchiveName);
                    if(!File.Exists(downloadedComponentFullName))
                    {
                        Trace.WriteLine(string.Format("ERROR in ValidateDownloadedArchives: file '{0}' does not exist", downloadedComponentFullName));
                        componentsValidated = false;
                        break;
                    }

                    string downloadedComponentHash = CalculateHash(downloadedComponentFullName);
                    if(null == downloadedComponentHash)
                    {
                        Trace.WriteLine(string.Format("ERROR in ValidateDownloadedArchives: hash of file '{0}' is not initialized", downloadedComponentFullName));
                        componentsValidated = false;
                        break;
                    }

                    if(downloadedComponentHash != validationList[i].ArchiveHash)
                    {
                        Trace.WriteLine(string.Format("ERROR in ValidateDownloadedArchives: hash of file '{0}' is '{1}' and is not equal '{2}'", downloadedComponentFullName, downloadedComponentHash, validationList[i].ArchiveHash));
                        componentsValidated = false;
                        break;
                    }
                }
            }
            if(componentsValidated)
                Trace.WriteLine(string.Format("INFO in ValidateDownloadedArchives: {0} components successfully validated", validationList.Count));
            return componentsValidated;
        }

        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex characters; bytes 0x0A and 0xFF, for example,
        /// become "0AFF". A missing file gives null without a message. An open or read error, or a
        /// digest that is not 16 bytes long, shows a message box and returns null. The file is
        /// opened with FileShare.None, so a file held open elsewhere cannot be hashed.
        /// </summary>
        private string CalculateHash(string fileName)
        {
            if(!File.Exists(fileName))
                return null;

            byte[] hash = null;
            FileStream sourceStream = null;
            try
            {
                sourceStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                hash = md5.ComputeHash(sourceStream);
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
            finally
            {
                if(null != sourceStream)
                {
                    sourceStream.Close();
                    sourceStream.Dispose();
                }
            }

            if(null == hash)
            {
                MessageBox.Show("Hash is null", "Внимание");
                return null;
            }

            if(16 != hash.Length)
            {
                MessageBox.Show("Hash.Length != 16", "Внимание");
                return null;
            }

            // Two hex digits per byte, with "X2" padding values below 16 with a leading zero.
            var hs = new StringBuilder();
            foreach(byte b in hash)
                hs.AppendFormat("{0:X2}", b);

            return hs.ToString();
        }

        /// <summary>
        /// Writes a GZip copy of componentName to compressedComponentName, creating the target
        /// folder or deleting an existing target first. Each open or create step returns false on
        /// failure. A copy failure is logged and reported as false after all three streams are
        /// closed. Disposing the GZipStream before the file stream writes out the compressed
        /// trailer.
        /// </summary>
        private bool CompressComponent(string componentName, string compressedComponentName)
        {
            // Проверяем наличие файла, который мы хотим упаковать.
            if(!File.Exists(componentName))
            {
                Trace.WriteLine(string.Format("ERROR in CompressComponent: File '{0}' does not exist", componentName));
                return false;
            }
            if(!Directory.Exists(Path.GetDirectoryName(compressedComponentName)))
            {
                string path = string.Empty;
                try
                {
                    path = Path.GetDirectoryName(compressedComponentName);
                    Directory.CreateDirectory(path);
                }
                catch(Exception e)
                {
                    Trace.WriteLine(string.Format("ERROR in CompressComponent: Can not create directory '{0}'", path));
                    return false;
                }
            }
            else if(File.Exists(compressedComponentName))
            {
                try { File.Delete(compressedComponentName); }
                catch(Exception e)
                {
                    Trace.WriteLine(string.Format("ERROR in CompressComponent: Can not delete file '{0}'", compressedComponentName));
                    return false;
                }
            }

            // Открываем стрим с файлом для его сжатия.
            FileStream sourceStream = null;
            FileStream compressedStream = null;
            GZipStream compressingStream = null;

            try
            {
                sourceStream = File.OpenRead(componentName);
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in CompressComponent: Can not open source stream '{0}'", componentName));
                return false;
            }

            try
            {
                compressedStream = File.Create(compressedComponentName);
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in CompressComponent: Can not create destination stream '{0}'", compressedComponentName));
                return false;
            }

            try
            {
                compressingStream = new GZipStream(compressedStream, CompressionMode.Compress);
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in CompressComponent: Can not create compressing stream with '{0}'", compressedComponentName));
                return false;
            }

            bool copyingCompleted = true;
            try
            {
                // Копируем исходный файл в поток,
                // который сожмет данные.
                sourceStream.CopyTo(compressingStream);
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in CompressComponent: Can not copy source stream {0} to compressing stream ({1})", componentName, e.Message));
                copyingCompleted = false;
            }
            finally
            {
                // Закрываем потоки.
                compressingStream.Dispose();
                sourceStream.Close();
                compressedStream.Close();

                sourceStream.Dispose();
                compressedStream.Dispose();
            }
            return copyingCompleted;
        }
        
        /// <summary>
        /// Unpacks a GZip file into decompressedComponentName through an in-memory buffer. The last
        /// four bytes of a GZip file hold the uncompressed length modulo 2^32, read here with
        /// BitConverter. That length plus 100 bytes of slack sizes the buffer, and the data is read
        /// 100 bytes at a time. For example, a 250-byte original gives a 350-byte buffer and reads
        /// of 100, 100, 50 and then 0. Any exception returns false.
        /// </summary>
        private bool DecompressComponent(string compressedComponentName, string decompressedComponentName)
        {
            byte[] quartet = null;
            FileStream compressedStream = null;
            FileStream decompressedStream = null;
            GZipStream decompressingStream = null;

            if(!File.Exists(compressedComponentName))
            {
                Trace.WriteLine(string.Format("ERROR in DecompressComponent: File '{0}' does not exist", compressedComponentName));
                return false;
            }

            bool decompressingCompleted = true;
            try
            {
                compressedStream = File.OpenRead(compressedComponentName);
                decompressingStream = new GZipStream(compressedStream, CompressionMode.Decompress, false);

                quartet = new byte[4];
                // The trailer is read straight from compressedStream, and the position is reset to
                // 0 before the GZipStream reads, so decompression starts at the header.
                compressedStream.Position = compressedStream.Length - 4;
                compressedStream.Read(quartet, 0, 4);
                compressedStream.Position = 0;
                int decompressedLength = BitConverter.ToInt32(quartet, 0);
                byte[] decompressedBytes = new byte[decompressedLength + 100];
                int decompressedTotal = 0;
                // The loop ends when Read returns 0 at the end of the data. The 100 bytes of slack
                // make room for a 100-byte request made at offset decompressedLength.
                while(true)
                {
                    int current = decompressingStream.Read(decompressedBytes, decompressedTotal, 100);
                    if(current == 0)
                        break;
                    
                    decompressedTotal += current;
                }

                // The target folder is created if needed or an old target deleted, and then
                // exactly decompressedTotal bytes are written.
                if(!Directory.Exists(Path.GetDirectoryName(decompressedComponentName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(decompressedComponentName));
                else if(File.Exists(decompressedComponentName))
                    File.Delete(decompressedComponentName);

                decompressedStream = new FileStream(decompressedComponentName, FileMode.Create);
                decompressedStream.Write(decompressedBytes, 0, decompressedTotal);
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("ERROR in DecompressComponent: File '{0}' decompression failed with message '{1}'", compressedComponentName, e.Message));
                decompressingCompleted = false;
            }
            finally
            {
                if(null != decompressingStream)
                    decompressingStream.Close();
                if(null != compressedStream)
                {
                    compressedStream.Close();
                    compressedStream.Dispose();
                }
                if(null != decompressedStream)
                {
                    decompressedStream.Close();
                    decompressedStream.Dispose();
                }
            }
            return decompressingCompleted;
        }

        /// <summary>
        /// Shows a red caption above a message in the embedded browser. Both strings go into the
        /// HTML as they are, so callers can include tags such as &lt;b&gt;. DocumentText loads
        /// asynchronously, so the loop pumps messages with Application.DoEvents until ReadyState is
        /// Complete, and other window events such as clicks can run during that wait.
        /// </summary>
        private void ExposeErrorMessage(string caption, string message)
        {
            try
            {
                webBrowser.DocumentText = string.Format("<html><body style='font-family: Tahoma, Arial, Verdana, sans-serif'><table align='center' width='90%' height='90%'><tr><td align='center' valign='bottom' style='font-size: 110%; color: red'><b>{0}</b></td></tr><tr><td align='center' valign='top' style='font-size: 90%'>{1}</td></tr></table></body></html>", caption, message);
            }
            catch(Exception e)
            {
                Trace.WriteLine("ERROR in ExposeErrorPattern: DocumentText loading failed");
                return;
            }

            while(webBrowser.ReadyState != WebBrowserReadyState.Complete)
                Application.DoEvents();
        }

        /// <summary>
        /// Works like ExposeErrorMessage with a caller-chosen caption color, converted by
        /// ColorTranslator.ToHtml, so Color.Green becomes "Green".
        /// </summary>
        private void ExposeMessage(string caption, string message, Color captionColor)
        {
            try
            {
                webBrowser.DocumentText = string.Format("<html><body style='font-family: Tahoma, Arial, Verdana, sans-serif'><table align='center' width='90%' height='90%'><tr><td align='center' valign='bottom' style='font-size: 110%; color: {0}'><b>{1}</b></td></tr><tr><td align='center' valign='top' style='font-size: 90%'>{2}</td></tr><table></body></html>", ColorTranslator.ToHtml(captionColor), caption, message);
            }
            catch(Exception e)
            {
                Trace.WriteLine("ERROR in ExposeMessagePattern: DocumentText loading failed");
                return;
            }

            while(webBrowser.ReadyState != WebBrowserReadyState.Complete)
                Application.DoEvents();
        }

        /// <summary>
        /// Shows the change notes of every assembly between the installed and target versions. It
        /// fails when productInfo is null or when the current or target assembly cannot be found in
        /// it. Each assembly in range with an UpdateList gets a heading row and a nested list of
        /// its modules' notes, in the order of AssemblyList.
        /// </summary>
        private bool ExposeProductDetails(ProductInfo productInfo, Version currentVersion, Version targetVersion)
        {
            if(null == productInfo)
            {
                Trace.WriteLine("ERROR in ExposeProductDetailsPattern: productInfo not initialized");
                return false;
            }

            if(null == productInfo.Assemblies[currentVersion])
            {
                Trace.WriteLine(string.Format("ERROR in ExposeProductDetailsPattern: release {0} (current) not initialized", currentVersion));
                return false;
            }

            if(null == productInfo.Assemblies[targetVersion])
            {
                Trace.WriteLine(string.Format("ERROR in ExposeProductDetailsPattern: release {0} (target) not initialized", currentVersion));
                return false;
            }

            StringBuilder builder = new StringBuilder();
            foreach(AssemblyInfo assemblyInfo in productInfo.Assemblies.AssemblyList)
            {
                Version version = assemblyInfo.AssemblyVersion;
                if((null != version) && (null != assemblyInfo.UpdateList) && (VersionInRange(version)))
                {
                    builder.AppendFormat("<tr><td bgcolor='#eeeeee' style='font-size: 100%'>Сборка версии {0}</td></tr><tr><td><ul style='font-size: 80%'>", assemblyInfo.AssemblyVersion);
                    foreach(UpdateInfo moduleUpdate in assemblyInfo.UpdateList)
                    {
                        builder.AppendFormat("Обновления модуля <b>{0}</b><ul>", moduleUpdate.ModuleName);
                        foreach(string update in moduleUpdate.ModuleUpdateList)
                            builder.AppendFormat("<li>{0}</li>", update);
                        builder.Append("</ul>");
                    }
                    builder.Append("</ul></td></tr>");
                }
            }

            try
            {
                webBrowser.DocumentText = string.Format("<html><body style='font-family: arial, verdana, sans-serif'><table width='100%' cellpadding='10' cellspacing='5'><tr><td align='center' style='font-size: 110%; color: green'><b>Список обновлений</b></td></tr>{0}</table></body></html>", builder);
            }
            catch(Exception e)
            {
                Trace.WriteLine("ERROR in ExposeProductDetailsPattern: DocumentText loading failed");
                return false;
            }

            while(webBrowser.ReadyState != WebBrowserReadyState.Complete)
                Application.DoEvents();

            return true;
        }

        /// <summary>
        /// True for versions between currentVersion and targetVersion, excluding the first and
        /// including the second, in either direction, so downgrades are covered. Upgrading from 1.2
        /// to 1.4 accepts 1.3 and 1.4 but not 1.2; downgrading from 1.4 to 1.2 accepts 1.3 and 1.4
        /// but not 1.2.
        /// </summary>
        private bool VersionInRange(Version version)
        {
            if(((version > currentVersion) && (version <= targetVersion)) || ((version <= currentVersion) && (version > targetVersion)))
                return true;
            return false;
        }

        /// <summary>
        /// Writes the caption, then one indented line per component, numbered from 1, with its
        /// status and every name, hash, version and command field. A null or empty list gets one
        /// explanatory line instead.
        /// </summary>
        private void TraceComponentList(string caption, List<ComponentInfo> componentList)
        {
            Trace.WriteLine(caption);
            if(null == componentList)
            {
                Trace.WriteLine("    traced list is not initialized");
                return;
            }
            if(0 == componentList.Count)
            {
                Trace.WriteLine("    traced list is emty");
                return;
            }

            Trace.Indent();
            for(int i = 0; i < componentList.Count; i++)
            {
                Trace.WriteLine(string.Format("{0}.    {1} FullName = '{2}'; RelativeName = '{3}'; ArchiveName = '{4}'; RelativeArchiveName = '{5}'; Hash = '{6}'; ArchiveHash = '{7}'; ComponentVersion = {8}; CmdBeforeRemove = '{9}'; CmdAfterRemove = '{10}'; CmdBeforeAddition = '{11}'; CmdAfterAddition = '{12}'", 
                    i + 1, 
                    componentList[i].Status, 
                    componentList[i].Name, 
                    componentList[i].RelativeName,
                    componentList[i].ArchiveName,
                    componentList[i].RelativeArchiveName,
                    componentList[i].Hash,
                    componentList[i].ArchiveHash,
                    componentList[i].ComponentVersion,
                    componentList[i].CmdBeforeRemove,
                    componentList[i].CmdAfterRemove,
                    componentList[i].CmdBeforeAddition,
                    componentList[i].CmdAfterAddition));
            }
            Trace.Unindent();
        }

        /// <summary>
        /// Writes the caption, then each string on its own indented numbered line, or one
        /// explanatory line for a null or empty list.
        /// </summary>
        private void TraceStringList(string caption, List<string> stringList)
        {
            Trace.WriteLine(caption);
            if(null == stringList)
            {
                Trace.WriteLine("    traced list is not initialized");
                return;
            }
            if(0 == stringList.Count)
            {
                Trace.WriteLine("    traced list is emty");
                return;
            }

            Trace.Indent();
            for(int i = 0; i < stringList.Count; i++)
                Trace.WriteLine(string.Format("{0}.    {1}", i + 1, stringList[i]));
            Trace.Unindent();
        }

        /// <summary>
        /// Logs every descriptor field, indented, right after parsing so the log shows exactly what
        /// the server supplied.
        /// </summary>
        private void TraceUpdateDescriptor(UpdateDescriptor descriptor)
        {
            if(null == descriptor)
            {
                Trace.WriteLine("ERROR in TraceUpdateDescriptor: update descriptor is not initialized");
                return;
            }
            Trace.Indent();
            Trace.WriteLine(string.Format("FtpRoot: {0}", descriptor.FtpRoot));
            Trace.WriteLine(string.Format("HttpRoot: {0}", descriptor.HttpRoot));
            Trace.WriteLine(string.Format("LatestVersion: {0}", descriptor.LatestVersion));
            Trace.WriteLine(string.Format("ProductType: {0}", descriptor.ProductType));
            Trace.WriteLine(string.Format("UpdateListArchiveHash: {0}", descriptor.UpdateListArchiveHash));
            Trace.WriteLine(string.Format("UpdateListCompressing: {0}", descriptor.UpdateListCompressing));
            Trace.WriteLine(string.Format("UpdateListFTPURL: {0}", descriptor.UpdateListFTPURL));
            Trace.WriteLine(string.Format("UpdateListHash: {0}", descriptor.UpdateListHash));
            Trace.WriteLine(string.Format("UpdateListHTTPURL: {0}", descriptor.UpdateListHTTPURL));
            Trace.WriteLine(string.Format("UpdateListName: {0}", descriptor.UpdateListName));
            Trace.Unindent();
        }

        /// <summary>
        /// Sets the bar and repaints it immediately, because the caller may keep the UI thread busy
        /// right afterward.
        /// </summary>
        private void ReportProgress(int value)
        {
            progressBar.Value = value;
            progressBar.Refresh();
        }

        /// <summary>
        /// Shows a tooltip at offset 50, -50 from the form's corner for 8000 milliseconds, with the
        /// icon set on toolTip.
        /// </summary>
        private void ShowBalloon(string message, ToolTipIcon toolTipIcon)
        {
            toolTip.ToolTipIcon = toolTipIcon;
            toolTip.Show(message, this, 50, -50, 8000);
        }

        /// <summary>
        /// Lets the user pick any listed assembly version. It reloads productInfo from the cached
        /// list when that file's MD5 still matches UpdateListHash; otherwise the productInfo from
        /// LoadUpdater is kept. After OK, the choice is read from AssemblyVersion.TargetVersion and
        /// becomes targetVersion, so the next install targets it even if it is older than the
        /// installed one.
        /// </summary>
        private void manualChoosingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool isUpdateListActual = false;
            string updateListPath = string.Format(@"{0}\{1}", Application.StartupPath, updateDescriptor.UpdateListName);
            Trace.WriteLine(string.Format("INFO in manualChoosingToolStripMenuItem_Click: updateListPath is '{0}'", updateListPath));
            if(File.Exists(updateListPath))
            {
                string existingUpdateListHash = CalculateHash(updateListPath);
                Trace.WriteLine(string.Format("INFO in manualChoosingToolStripMenuItem_Click: hash of existing update list '{0}' is {1}", updateListPath, existingUpdateListHash));
                if(!string.IsNullOrEmpty(existingUpdateListHash) && existingUpdateListHash == updateDescriptor.UpdateListHash)
                    isUpdateListActual = true;
            }

            if(isUpdateListActual)
            {
                Trace.WriteLine(string.Format("INFO in manualChoosingToolStripMenuItem_Click: existing update list '{0}' has actual state", updateListPath));

                productInfo = GetProductInfo(updateListPath, productType);
                if(null == productInfo)
                    Trace.WriteLine(string.Format("ERROR in manualChoosingToolStripMenuItem_Click: product info in file '{0}' is not initialized", updateListPath));
            }

            // The dialog is reused between openings and recreated only when missing or being
            // disposed.
            if((null == formAssemblyVersionChoice) || formAssemblyVersionChoice.Disposing)
                formAssemblyVersionChoice = new FormAssemblyVersionChoice();
            
            formAssemblyVersionChoice.ProductInformation = productInfo;
            if(DialogResult.OK != formAssemblyVersionChoice.ShowDialog())
                return;

            if(null == AssemblyVersion.TargetVersion)
                return;

            targetVersion = AssemblyVersion.TargetVersion;
            Trace.WriteLine(string.Format("INFO in manualChoosingToolStripMenuItem_Click: targetVersion is {0}", targetVersion));
            ExposeMessage(string.Format("Всё готово к установке версии {0}", targetVersion), string.Format("Текущая версия продукта {0} {1}. Нажмите кнопку \"Установить\" для установки версии {2}", productType, currentVersion, targetVersion), Color.Green);

            ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
        }

        /// <summary>
        /// Same cache test as LoadUpdater and manualChoosingToolStripMenuItem_Click: true only when
        /// the list file exists and its non-empty MD5 equals UpdateListHash.
        /// </summary>
        private bool IsUpdateListActual()
        {
            bool isUpdateListActual = false;
            string updateListPath = string.Format(@"{0}\{1}", Application.StartupPath, updateDescriptor.UpdateListName);
            Trace.WriteLine(string.Format("INFO in FormUpdater_Load: updateListPath = '{0}'", updateListPath));
            if(File.Exists(updateListPath))
            {
                string existingUpdateListHash = CalculateHash(updateListPath);
                Trace.WriteLine(string.Format("INFO in FormUpdater_Load: Hash of existing update list is {0}", existingUpdateListHash));
                if(!string.IsNullOrEmpty(existingUpdateListHash) && existingUpdateListHash == updateDescriptor.UpdateListHash)
                    isUpdateListActual = true;
            }
            return isUpdateListActual;
        }

        private void manualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string pageName = string.Format(@"{0}\Manual\Manual.html", Application.StartupPath);

            if(!File.Exists(pageName))
            {
                ExposeErrorMessage("Сбой при открытии справки", string.Format("Файл справки {0} не найден", pageName));
                return;
            }

            try
            { Process.Start(string.Format("file://{0}", pageName)); }
            catch(Exception exc)
            {
                Trace.WriteLine(string.Format("ERROR in manualToolStripMenuItem_Click: Process.Start failed for file {0} with exception\r\n{1}", pageName, exc.Message));
            }
        }

        /// <summary>
        /// Menu route to installation. Unlike the button it never cancels: it shows progress
        /// without cancellation while the lists are collected, then runs DoUpdating with the same
        /// failure handling as the button.
        /// </summary>
        private void installToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReportProgress(0);
            ManageControlsAbility(UpdatingControlsState.ProcessWithoutCancellation);
            if(!CollectComponentLists())
            {
                Trace.WriteLine("ERROR in buttonInstallUpdate_Click: CollectComponentLists failed");

                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                ExposeErrorMessage("Обновление не выполнено", "Процесс сбора информации о компонентах обновления завершился неудачей или был прерван пользователем");
                return;
            }

            ManageControlsAbility(UpdatingControlsState.ProcessSupportsCancellation);
            if(!DoUpdating())
            {
                Trace.WriteLine("ERROR in buttonInstallUpdate_Click: DoUpdating failed");

                ManageControlsAbility(UpdatingControlsState.ReadyToUpdate);
                ExposeErrorMessage("Обновление не выполнено", "Процесс обновления завершился неудачей");
            }
        }

        /// <summary>
        /// Closing runs FormUpdater_FormClosing, which saves the log and cancels any running
        /// download.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
        
        /// <summary>
        /// Same as manualToolStripMenuItem_Click, but it opens Manual\About.html.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string pageName = string.Format(@"{0}\Manual\About.html", Application.StartupPath);

            if(!File.Exists(pageName))
            {
                ExposeErrorMessage("Сбой при открытии справки", string.Format("Файл справки {0} не найден", pageName));
                return;
            }

            try
            { Process.Start(string.Format("file://{0}", pageName)); }
            catch(Exception exc)
            {
                Trace.WriteLine(string.Format("ERROR in aboutToolStripMenuItem_Click: Process.Start failed for file {0} with exception\r\n{1}", pageName, exc.Message));
            }
        }
        /// <summary>
        /// Sets the status label from any thread. Off the UI thread it posts itself through
        /// BeginInvoke and returns at once; on the UI thread it sets the text and repaints
        /// immediately.
        /// </summary>
        private void SetLabelUpdateStatus(string label)
        {
            if(this.InvokeRequired)
            {
                SetLabelTextDelegate d = new SetLabelTextDelegate(SetLabelUpdateStatus);
                this.BeginInvoke(d, new object[] { label });
                return;
            }

            labelDownloadStatus.Text = label;
            labelDownloadStatus.Refresh();
        }

        private void collectVersionInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void downloadUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void installUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Restores the window from the tray menu. The form is hidden from the taskbar, so the tray
        /// icon and its menu are the way back to it.
        /// </summary>
        private void showToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Tray menu exit, which goes through the same closing path as the main menu.
        /// </summary>
        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Double-clicking the tray icon restores the window the same way as the tray menu.
        /// </summary>
        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            WindowState = FormWindowState.Normal;
        }

        private void notifyIcon_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
        }
    }
}
