using System.Collections.Generic;

namespace Updater
{
    /// <summary>
    /// тип продукта
    /// </summary>
    public class ProductType
    {
        /// <summary>
        /// имя типа продукта
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// список типов  модулей
        /// </summary>
        public List<string> ModuleTypes;

        /// <summary>
        /// Starts with an empty module type list, so callers can add to it without a null check.
        /// </summary>
        public ProductType()
        {
            this.ModuleTypes = new List<string>();
        }
    }

    /// <summary>
    /// настройки Exporter
    /// </summary>
    public class ExporterSettings
    {
        /// <summary>
        /// список типов продуктов
        /// </summary>
        public List<ProductType> ProductTypes;
        /// <summary>
        /// ftp url обновления updatedescriptor
        /// </summary>
        public string UpdateDescriptorFTPURL { get; set; }
        /// <summary>
        /// интернет url обновления  updatedescriptor
        /// </summary>
        public string UpdateDescriptorHTTPURL { get; set; }
        /// <summary>
        /// updatedescriptor
        /// </summary>
        public string UpdateDescriptorName { get; set; }

        /// <summary>
        /// Starts with an empty product type list. The URL and name properties stay null until they
        /// are set.
        /// </summary>
        public ExporterSettings()
        {
            this.ProductTypes = new List<ProductType>();
        }
    }
}
