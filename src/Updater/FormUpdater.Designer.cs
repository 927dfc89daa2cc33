namespace Updater
{
    partial class FormUpdater
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdater));
            this.backgroundWorkerDownloading = new System.ComponentModel.BackgroundWorker();
            this.panelControl = new System.Windows.Forms.Panel();
            this.pictureBoxWarning = new System.Windows.Forms.PictureBox();
            this.labelWarning = new System.Windows.Forms.Label();
            this.buttonUpdatingProcess = new System.Windows.Forms.Button();
            this.panelDownloadProgress = new System.Windows.Forms.Panel();
            this.labelDownloadStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.backgroundWorkerInstallation = new System.ComponentModel.BackgroundWorker();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.updateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.installToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualChoosingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.delayedUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.collectVersionInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.installUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panelControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarning)).BeginInit();
            this.panelDownloadProgress.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // backgroundWorkerDownloading
            // 
            this.backgroundWorkerDownloading.WorkerReportsProgress = true;
            this.backgroundWorkerDownloading.WorkerSupportsCancellation = true;
            // 
            // panelControl
            // 
            this.panelControl.BackColor = System.Drawing.SystemColors.Control;
            this.panelControl.Controls.Add(this.pictureBoxWarning);
            this.panelControl.Controls.Add(this.labelWarning);
            this.panelControl.Controls.Add(this.buttonUpdatingProcess);
            this.panelControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl.Location = new System.Drawing.Point(0, 280);
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new System.Drawing.Size(775, 78);
            this.panelControl.TabIndex = 55;
            // 
            // pictureBoxWarning
            // 
            this.pictureBoxWarning.Location = new System.Drawing.Point(13, 51);
            this.pictureBoxWarning.Name = "pictureBoxWarning";
            this.pictureBoxWarning.Size = new System.Drawing.Size(20, 18);
            this.pictureBoxWarning.TabIndex = 4;
            this.pictureBoxWarning.TabStop = false;
            this.pictureBoxWarning.Visible = false;
            // 
            // labelWarning
            // 
            this.labelWarning.AutoSize = true;
            this.labelWarning.Location = new System.Drawing.Point(38, 56);
            this.labelWarning.Name = "labelWarning";
            this.labelWarning.Size = new System.Drawing.Size(69, 13);
            this.labelWarning.TabIndex = 3;
            this.labelWarning.Text = "labelWarning";
            this.labelWarning.Visible = false;
            // 
            // buttonUpdatingProcess
            // 
            this.buttonUpdatingProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUpdatingProcess.Enabled = false;
            this.buttonUpdatingProcess.Location = new System.Drawing.Point(663, 6);
            this.buttonUpdatingProcess.Name = "buttonUpdatingProcess";
            this.buttonUpdatingProcess.Size = new System.Drawing.Size(100, 35);
            this.buttonUpdatingProcess.TabIndex = 2;
            this.buttonUpdatingProcess.Text = "Установить";
            this.buttonUpdatingProcess.UseVisualStyleBackColor = true;
            this.buttonUpdatingProcess.Click += new System.EventHandler(this.buttonInstallUpdate_Click);
            // 
            // panelDownloadProgress
            // 
            this.panelDownloadProgress.BackColor = System.Drawing.SystemColors.Control;
            this.panelDownloadProgress.Controls.Add(this.labelDownloadStatus);
            this.panelDownloadProgress.Controls.Add(this.progressBar);
            this.panelDownloadProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelDownloadProgress.Location = new System.Drawing.Point(0, 221);
            this.panelDownloadProgress.Name = "panelDownloadProgress";
            this.panelDownloadProgress.Size = new System.Drawing.Size(775, 59);
            this.panelDownloadProgress.TabIndex = 56;
            this.panelDownloadProgress.Visible = false;
            // 
            // labelDownloadStatus
            // 
            this.labelDownloadStatus.AutoSize = true;
            this.labelDownloadStatus.Location = new System.Drawing.Point(10, 10);
            this.labelDownloadStatus.Name = "labelDownloadStatus";
            this.labelDownloadStatus.Size = new System.Drawing.Size(90, 13);
            this.labelDownloadStatus.TabIndex = 5;
            this.labelDownloadStatus.Text = "Статус загрузки";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(13, 30);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(748, 20);
            this.progressBar.TabIndex = 4;
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 24);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(775, 197);
            this.webBrowser.TabIndex = 57;
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(775, 24);
            this.menuStrip.TabIndex = 58;
            this.menuStrip.Text = "menuStrip1";
            // 
            // updateToolStripMenuItem
            // 
            this.updateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.installToolStripMenuItem,
            this.manualChoosingToolStripMenuItem,
            this.delayedUpdateToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.updateToolStripMenuItem.Name = "updateToolStripMenuItem";
            this.updateToolStripMenuItem.Size = new System.Drawing.Size(81, 20);
            this.updateToolStripMenuItem.Text = "Обновление";
            // 
            // installToolStripMenuItem
            // 
            this.installToolStripMenuItem.Name = "installToolStripMenuItem";
            this.installToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.installToolStripMenuItem.Text = "Установить";
            this.installToolStripMenuItem.Click += new System.EventHandler(this.installToolStripMenuItem_Click);
            // 
            // manualChoosingToolStripMenuItem
            // 
            this.manualChoosingToolStripMenuItem.Enabled = false;
            this.manualChoosingToolStripMenuItem.Name = "manualChoosingToolStripMenuItem";
            this.manualChoosingToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.manualChoosingToolStripMenuItem.Text = "Выбрать вручную...";
            this.manualChoosingToolStripMenuItem.Click += new System.EventHandler(this.manualChoosingToolStripMenuItem_Click);
            // 
            // delayedUpdateToolStripMenuItem
            // 
            this.delayedUpdateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.collectVersionInfoToolStripMenuItem,
            this.downloadUpdatesToolStripMenuItem,
            this.installUpdatesToolStripMenuItem});
            this.delayedUpdateToolStripMenuItem.Enabled = false;
            this.delayedUpdateToolStripMenuItem.Name = "delayedUpdateToolStripMenuItem";
            this.delayedUpdateToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.delayedUpdateToolStripMenuItem.Text = "Поэтапное";
            // 
            // collectVersionInfoToolStripMenuItem
            // 
            this.collectVersionInfoToolStripMenuItem.Name = "collectVersionInfoToolStripMenuItem";
            this.collectVersionInfoToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
            this.collectVersionInfoToolStripMenuItem.Text = "Шаг 1: Собрать информацию";
            this.collectVersionInfoToolStripMenuItem.Click += new System.EventHandler(this.collectVersionInfoToolStripMenuItem_Click);
            // 
            // downloadUpdatesToolStripMenuItem
            // 
            this.downloadUpdatesToolStripMenuItem.Name = "downloadUpdatesToolStripMenuItem";
            this.downloadUpdatesToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
            this.downloadUpdatesToolStripMenuItem.Text = "Шаг 2: Загрузить обновления";
            this.downloadUpdatesToolStripMenuItem.Click += new System.EventHandler(this.downloadUpdatesToolStripMenuItem_Click);
            // 
            // installUpdatesToolStripMenuItem
            // 
            this.installUpdatesToolStripMenuItem.Name = "installUpdatesToolStripMenuItem";
            this.installUpdatesToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
            this.installUpdatesToolStripMenuItem.Text = "Шаг 3: Установить обновления";
            this.installUpdatesToolStripMenuItem.Click += new System.EventHandler(this.installUpdatesToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.exitToolStripMenuItem.Text = "Выход";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.manualToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
            this.helpToolStripMenuItem.Text = "Помощь";
            // 
            // manualToolStripMenuItem
            // 
            this.manualToolStripMenuItem.Name = "manualToolStripMenuItem";
            this.manualToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.manualToolStripMenuItem.Text = "Руководство";
            this.manualToolStripMenuItem.Click += new System.EventHandler(this.manualToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.aboutToolStripMenuItem.Text = "О программе";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon.BalloonTipTitle = "Обновление Мотор-Мастер";
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "TorneRo Updater";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showToolStripMenuItem,
            this.closeToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(134, 48);
            // 
            // showToolStripMenuItem
            // 
            this.showToolStripMenuItem.Name = "showToolStripMenuItem";
            this.showToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.showToolStripMenuItem.Text = "Показать";
            this.showToolStripMenuItem.Click += new System.EventHandler(this.showToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.closeToolStripMenuItem.Text = "Выход";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // FormUpdater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(775, 358);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.panelDownloadProgress);
            this.Controls.Add(this.panelControl);
            this.Controls.Add(this.menuStrip);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.Name = "FormUpdater";
            this.ShowInTaskbar = false;
            this.Text = "TorneRo Updater";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormUpdater_FormClosing);
            this.Load += new System.EventHandler(this.FormUpdater_Load);
            this.panelControl.ResumeLayout(false);
            this.panelControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarning)).EndInit();
            this.panelDownloadProgress.ResumeLayout(false);
            this.panelDownloadProgress.PerformLayout();
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.BackgroundWorker backgroundWorkerDownloading;
        private System.Windows.Forms.Panel panelControl;
        private System.Windows.Forms.Button buttonUpdatingProcess;
        private System.Windows.Forms.Panel panelDownloadProgress;
        private System.Windows.Forms.Label labelDownloadStatus;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.ComponentModel.BackgroundWorker backgroundWorkerInstallation;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.Label labelWarning;
        private System.Windows.Forms.PictureBox pictureBoxWarning;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem updateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem installToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualChoosingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem delayedUpdateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem collectVersionInfoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem installUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem showToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
    }
}
