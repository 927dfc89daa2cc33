using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

namespace Updater
{
    partial class FormProcessTermination
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormProcessTermination));
            this.listViewProcesses = new System.Windows.Forms.ListView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.labelTerm = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.labelTimeout = new System.Windows.Forms.Label();
            this.timerTimeout = new System.Windows.Forms.Timer(this.components);
            this.timerUpdateProcess = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // listViewProcesses
            // 
            this.listViewProcesses.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewProcesses.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewProcesses.LargeImageList = this.imageList;
            this.listViewProcesses.Location = new System.Drawing.Point(15, 69);
            this.listViewProcesses.MultiSelect = false;
            this.listViewProcesses.Name = "listViewProcesses";
            this.listViewProcesses.Size = new System.Drawing.Size(459, 119);
            this.listViewProcesses.SmallImageList = this.imageList;
            this.listViewProcesses.TabIndex = 1;
            this.listViewProcesses.UseCompatibleStateImageBehavior = false;
            this.listViewProcesses.View = System.Windows.Forms.View.List;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "0020_21.ico");
            // 
            // labelTerm
            // 
            this.labelTerm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTerm.Location = new System.Drawing.Point(12, 9);
            this.labelTerm.Name = "labelTerm";
            this.labelTerm.Size = new System.Drawing.Size(465, 57);
            this.labelTerm.TabIndex = 2;
            this.labelTerm.Text = resources.GetString("labelTerm.Text");
            this.labelTerm.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(369, 204);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(105, 43);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Отмена";
            this.toolTip.SetToolTip(this.buttonCancel, "Отменить процесс обновления без закрытия процессов");
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelTimeout
            // 
            this.labelTimeout.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTimeout.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelTimeout.ForeColor = System.Drawing.Color.Blue;
            this.labelTimeout.Location = new System.Drawing.Point(12, 204);
            this.labelTimeout.Name = "labelTimeout";
            this.labelTimeout.Size = new System.Drawing.Size(337, 43);
            this.labelTimeout.TabIndex = 6;
            this.labelTimeout.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timerTimeout
            // 
            this.timerTimeout.Interval = 1000;
            this.timerTimeout.Tick += new System.EventHandler(this.timerTimeout_Tick);
            // 
            // timerUpdateProcess
            // 
            this.timerUpdateProcess.Interval = 3000;
            this.timerUpdateProcess.Tick += new System.EventHandler(this.timerUpdateProcess_Tick);
            // 
            // FormProcessTermination
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 263);
            this.Controls.Add(this.labelTimeout);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelTerm);
            this.Controls.Add(this.listViewProcesses);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormProcessTermination";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Завершение процессов";
            this.Shown += new System.EventHandler(this.FormProcessTermination_Shown);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView listViewProcesses;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Label labelTerm;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Label labelTimeout;
        private System.Windows.Forms.Timer timerTimeout;
        private System.Windows.Forms.Timer timerUpdateProcess;

        public int TimeoutCounter { get; set; }
        public List<Process> ProcessList { get; set; }
        public List<String> ComponentList { get; set; }

        private void StartTimers()
        {
            timerUpdateProcess.Enabled = true;
            timerTimeout.Enabled = true;
        }

        private void StopTimers()
        {
            timerUpdateProcess.Enabled = false;
            timerTimeout.Enabled = false;
        }

        /// <summary>
        /// Составление списка процессов, которые содержат
        /// компоненты, указанные в списке ComponentList
        /// </summary>
        /// <returns></returns>
        public bool GetOwnerProcessList()
        {
            if (ComponentList == null)
            {
                return false;
            }

            if (ProcessList == null)
            {
                ProcessList = new List<Process>();
            }
            else
            {
                ProcessList.ForEach(p => p.Dispose());
                ProcessList.Clear();
            }

            Process[] processes = Process.GetProcesses();

            if (processes == null)
            {
                MessageBox.Show( "Невозможно получить список запущенных процессов", "Внимание" );
                return false;
            }

            bool state = true;

            // перебор всех процессов
            foreach (Process proc in processes)
            {
                // список модулей загруженных процессом
                ProcessModuleCollection modules = null;
                try
                {
                    if (!proc.HasExited)
                    {
                        modules = proc.Modules;
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Win32Exception)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format("Сбой при попытке получения списка модулей процесса {0}:\r\n{1}", proc.Id, ex.Message));
                    state = false;
                    break;
                }

                if (modules == null)
                {
                    MessageBox.Show(String.Format("Сбой при попытке получения списка модулей процесса {0}", proc.MainModule));
                    state = false;
                    break;
                }

                bool ownerProcess = false;

                // перебор модулей загруженных процессом
                foreach (ProcessModule module in modules)
                {
                    // перебор списка компонентов
                    for (int i = 0; i < ComponentList.Count; i++)
                    {
                        // имя модуля процесса является именем одного из компонентов из списка
                        if (String.Equals(module.FileName, ComponentList[i], StringComparison.OrdinalIgnoreCase))
                        {
                            ownerProcess = true;
                            break;
                        }
                    }

                    if (ownerProcess)
                    {
                        ProcessList.Add(proc);
                        break;
                    }
                }
            }

            // процессы, не попавшие в список, больше не нужны
            foreach (Process proc in processes)
            {
                if (!ProcessList.Contains(proc))
                {
                    proc.Dispose();
                }
            }

            return state;
        }

        /// <summary>
        /// Обновить метку таймера
        /// </summary>
        /// <param name="counter">количество секунд таймера таймаута закрытия процессов</param>
        void UpdateLabelTimeout(int counter)
        {
            labelTimeout.Text = String.Format("До принудительного завершения процессов осталось {0} секунд", counter);
            labelTimeout.Update();
        }

        /// <summary>
        /// Обновление метки таймера таймаута с заданным цветом текста
        /// </summary>
        /// <param name="counter">секунды таймаута</param>
        /// <param name="color">цвет текста метки</param>
        void UpdateLabelTimeout(int counter, Color color)
        {
            labelTimeout.ForeColor = color;
            labelTimeout.Text = String.Format("До принудительного завершения процессов осталось {0} секунд", counter);
            labelTimeout.Update();
        }

        // Снимок запущенных процессов
        void CollectProcessesInfo()
        {
            if (ProcessList == null)
            {
                ProcessList = new List<Process>();
            }
            else
            {
                ProcessList.Clear();
            }

            try
            {
                Process[] processes = Process.GetProcesses();

                foreach (Process proc in processes)
                {
                    if (proc.ProcessName == "MotorScan" ||
                        proc.ProcessName == "Reporter" ||
                        proc.ProcessName == "MotorLoader" ||
                        proc.ProcessName == "InternalApplication" ||
                        proc.ProcessName == "mtexpr" ||
                        proc.ProcessName == "usb_osc2")
                    {
                        ProcessList.Add(proc);
                    }
                }
            }
            catch (Exception)
            {
                ProcessList.Clear();
                ProcessList = null;
            }
        }

        void DisplayProcessList(List<Process> processes)
        {
            listViewProcesses.Clear();

            if (processes == null)
            {
                return;
            }

            foreach (Process p in processes)
            {
                try
                {
                    listViewProcesses.Items.Add(String.Format("{0} ({1})", p.ProcessName, p.MainModule.FileName), 0);
                }
                catch (Exception)
                {
                    // процесс уже завершился или его модуль недоступен
                }
            }
        }

        bool TerminateProcesses(List<Process> processes)
        {
            if (processes == null)
            {
                return false;
            }

            try
            {
                foreach (Process proc in processes)
                {
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        void CheckProcesses(List<Process> processes)
        {
            // удаление из списка завершившие свою работу процессы
            if (processes == null)
            {
                return;
            }

            try
            {
                for (int i = 0; i < processes.Count;i++)
                {
                    if (processes[i].HasExited)
                    {
                        processes.RemoveAt(i);
                        i--;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            DisplayProcessList(processes);
        }

        public void SetProcessList(List<Process> processes)
        {
            ProcessList = processes;
            DisplayProcessList(ProcessList);
        }


        private void buttonTerminateProcesses_Click(object sender, EventArgs e)
        {
            if (TerminateProcesses(ProcessList))
            {
                this.DialogResult = DialogResult.OK;
                return;
            }
            CheckProcesses(ProcessList);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void timerTimeout_Tick(object sender, EventArgs e)
        {
            if (0 < TimeoutCounter)
            {
                TimeoutCounter--;

                if (10 < TimeoutCounter)
                {
                    UpdateLabelTimeout(TimeoutCounter);
                }
                else 
                {
                    UpdateLabelTimeout(TimeoutCounter, Color.Red);
                }

                return;
            }


            StopTimers();

            if (!GetOwnerProcessList())
            {
                this.DialogResult = DialogResult.Abort;
                return;
            }

            if (0 < ProcessList.Count)
            {
                if (TerminateProcesses(ProcessList))
                {
                    this.DialogResult = DialogResult.OK;
                    return;
                }
                this.DialogResult = DialogResult.Abort;
            }
            else
            {
                // процессы завершились сами к концу отсчёта
                this.DialogResult = DialogResult.OK;
            }
        }

        private void FormProcessTermination_Shown(object sender, EventArgs e)
        {
            if (ProcessList != null)
            {
                DisplayProcessList(ProcessList);
            }

            TimeoutCounter = 60;
                
            UpdateLabelTimeout(TimeoutCounter, Color.Blue);
            StartTimers();
        }

        private void timerUpdateProcess_Tick(object sender, EventArgs e)
        {
            if (!GetOwnerProcessList())
            {
                StopTimers();
                this.DialogResult = DialogResult.Abort;
                return;
            }

            if (ProcessList == null)
            {
                StopTimers();
                this.DialogResult = DialogResult.Abort;
                return;
            }

            if (ProcessList.Count == 0)
            {
                StopTimers();
                listViewProcesses.Clear();
                this.DialogResult = DialogResult.OK;
                return;
            }

            DisplayProcessList(ProcessList);
        }
    }
}
