/*
 * Lists a product's assemblies by version and description and lets the user pick one to install.
 * Assigning ProductInformation refills the list and disables OK. Selecting a row enables OK, and
 * OK writes that row's Version to AssemblyVersion.TargetVersion before returning DialogResult.OK.
 * Cancel returns without changing it.
 */
using System;
using System.Windows.Forms;

namespace Updater
{
    /// <summary>
    /// Диалог ручного выбора версии продукта для установки
    /// </summary>
    public partial class FormAssemblyVersionChoice : Form
    {
        private ProductInfo productInformation;

        public FormAssemblyVersionChoice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Продукт, сборки которого предлагаются для выбора
        /// </summary>
        public ProductInfo ProductInformation
        {
            get { return productInformation; }
            set
            {
                productInformation = value;
                // The list is rebuilt on every assignment, so a null product or null assembly set
                // leaves it empty with OK disabled.
                DisplayAssemblyList();
            }
        }

        /// <summary>
        /// Заполнить список сборок продукта (версия и описание)
        /// </summary>
        private void DisplayAssemblyList()
        {
            listViewAssemblies.Items.Clear();
            buttonOK.Enabled = false;

            if ((productInformation == null) || (productInformation.Assemblies == null))
            {
                return;
            }

            foreach (AssemblyInfo assemblyInfo in productInformation.Assemblies.AssemblyList)
            {
                ListViewItem item = new ListViewItem(assemblyInfo.AssemblyVersion.ToString());
                item.SubItems.Add(assemblyInfo.Description);
                // OK reads the Version object kept in Tag, so the text column is only for display.
                item.Tag = assemblyInfo.AssemblyVersion;
                listViewAssemblies.Items.Add(item);
            }
        }

        private void listViewAssemblies_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = (0 < listViewAssemblies.SelectedItems.Count);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // OK is enabled only while a row is selected, so SelectedItems has at least one entry
            // here.
            AssemblyVersion.TargetVersion = (Version)listViewAssemblies.SelectedItems[0].Tag;
            this.DialogResult = DialogResult.OK;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
