using System;

namespace Updater
{
    /// <summary>
    /// Класс описывает параметры для доступа к AssemplyInfo и к UpdateList
    /// </summary>
    public class UpdateDescriptor
    {
        /// <summary>
        /// The parameterless constructor passes an empty string, so this is empty rather than null
        /// until it is assigned.
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// интернет Url  для скачивания updatedescriptor
        /// </summary>
        public string HttpRoot { get; set; }

        /// <summary>
        /// ftp Url  для закачки updatedescriptor
        /// </summary>
        public string FtpRoot { get; set; }

        /// <summary>
        /// имя файла updatedescriptor
        /// </summary>
        public string UpdateListName { get; set; }

        /// <summary>
        /// интернет Url  для открачки updatelist
        /// </summary>
        public string UpdateListHTTPURL { get; set; }

        /// <summary>
        /// ftp Url обновления updatelist
        /// </summary>
        public string UpdateListFTPURL { get; set; }

        /// <summary>
        /// степень компрессии UpdateList
        /// </summary>
        public CompressingType UpdateListCompressing { get; set; }

        /// <summary>
        /// хэш файла UpdateList
        /// </summary>
        public string UpdateListHash { get; set; }

        /// <summary>
        /// хэш архива UpdateList
        /// </summary>
        public string UpdateListArchiveHash { get; set; }

        /// <summary>
        /// последняя версия
        /// </summary>
        public Version LatestVersion { get; set; }

        /// <summary>
        /// Конструктор  - создает UpdateDescriptor без параметров
        /// </summary>
        public UpdateDescriptor()
            : this(string.Empty)
        { }

        /// <summary>
        /// Конструктор создает UpdateDescriptor с заданным типом продукта
        /// </summary>
        /// <param name="productType">имя типа продукта</param>
        public UpdateDescriptor(string productType)
        {
            // Only ProductType is set here. The other strings and LatestVersion start null.
            // UpdateListCompressing starts as Zip, the zero value of CompressingType, not None.
            this.ProductType = productType;
        }
    }
}
