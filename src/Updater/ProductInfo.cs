using System;
using System.Xml.Serialization;


namespace Updater
{
    public class ProductInfo
    {
        /// <summary>
        /// коллекция AssemblyInfo
        /// </summary>
        public AssemblyInfoCollection Assemblies { get; set; }

        /// <summary>
        /// тип продукта
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Assemblies is never null after construction. A new product has an empty collection.
        /// </summary>
        public ProductInfo()
        {
            this.Assemblies = new AssemblyInfoCollection();
        }
    }
}
