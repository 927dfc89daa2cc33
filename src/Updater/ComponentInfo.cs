using System;
using System.Diagnostics;
using System.IO;

namespace Updater
{
    public class ComponentInfo : IComparable
    {
        private bool infoCollected = false;

        /// <summary>
        /// Имя компонента, полное
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Имя архива компонента, полное
        /// </summary>
        public String ArchiveName { get; set; }
        /// <summary>
        /// Имя компонента, сокращенное, относительное
        /// </summary>
        public String RelativeName { get; set; }
        /// <summary>
        /// Имя архива компонента, сокращенное, относительное
        /// </summary>
        public String RelativeArchiveName { get; set; }
        /// <summary>
        /// Код контрольной суммы MD5 компонента
        /// </summary>
        public String Hash { get; set; }
        /// <summary>
        /// Код контрольной суммы MD5 архива компонента
        /// </summary>
        public String ArchiveHash { get; set; }
        /// <summary>
        /// Команда выполняемая перед добавлением компонента
        /// </summary>
        public String CmdBeforeAddition { get; set; }
        /// <summary>
        /// Команда выполняемая после добавления компонента
        /// </summary>
        public String CmdAfterAddition { get; set; }
        /// <summary>
        /// Команда выполняемая перед удалением компонента
        /// </summary>
        public String CmdBeforeRemove { get; set; }
        /// <summary>
        /// Команда выполняемая после удаления компонента
        /// </summary>
        public String CmdAfterRemove { get; set; }
        /// <summary>
        /// Версия компонента
        /// </summary>
        public Version ComponentVersion { get; set; }
        /// <summary>
        /// Статус компонента отностительно цели обновления
        /// </summary>
        public ComponentStatus Status { get; set; }
        /// <summary>
        /// Компонент присутствует на сервере
        /// </summary>
        public bool ServerPresented { get; set; }

        /// <summary>
        /// Информация о файле
        /// </summary>
        public FileVersionInfo FileVersionInformation { get; set; }

        /// <summary>
        /// Информация о файле
        /// </summary>
        public FileInfo FileInformation { get; set; }

        /// <summary>
        /// Размер файла компонента
        /// </summary>

        public long Size { get; set; }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ComponentInfo()
        {
        }

        /// <summary>
        /// Конструктор по имени компонента
        /// </summary>
        /// <param name="name">Имя</param>
        public ComponentInfo(String name)
        {
            // Only Name is set here. InfoCollected stays false until CollectInformation succeeds.
            this.Name = name;
        }

        /// <summary>
        /// Копия компонента (изменения копии не затрагивают исходный компонент)
        /// </summary>
        public ComponentInfo Clone()
        {
            // The copy is shallow: it shares the FileVersionInfo, FileInfo and Version objects
            // with the original and keeps its InfoCollected flag. Only assigning a new value to a
            // property of the copy leaves the original untouched.
            return (ComponentInfo)this.MemberwiseClone();
        }

        // Указывает, что информация о компоненте была собрана методом CollectInformation
        public bool InfoCollected
        {
            // Only CollectInformation sets this flag, and a clone carries over the value of its
            // source.
            get { return infoCollected; }
        }

        /// <summary>
        /// Признак того, является ли данный объект директорией
        /// </summary>
        public bool IsDirectory
        {
            get
            {
                // With both names null or empty, the object is treated as a file.
                if (String.IsNullOrEmpty(this.RelativeName) && String.IsNullOrEmpty(this.Name))
                {
                    return false;
                }

                // A non-empty RelativeName decides alone, and Name is not consulted at all.
                if (!String.IsNullOrEmpty(this.RelativeName))
                {
                    // A path counts as a directory only when it ends with a backslash. For example
                    // "bin\" gives true, while "bin\a.dll" and "bin/" give false.
                    if ('\\' != RelativeName[RelativeName.Length - 1])
                    {
                        return false;
                    }
                }
                else if ('\\' != Name[Name.Length - 1])
                {
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Подробная информация о компоненте
        /// </summary>
        public String Details
        {
            get
            {
                String details = String.Empty;

                if (this.InfoCollected)
                {
                    // With information collected but both objects null, Details is an empty
                    // string.
                    if (this.FileInformation != null)
                    {
                        details = String.Format("Name: {0}\r\nLenght: {1}\r\nLastWriteTime: {2}",
                            this.FileInformation.Name,
                            this.FileInformation.Length,
                            this.FileInformation.LastWriteTime);
                    }

                    // The FileInfo text is passed in as {0} so the version details are appended
                    // after it. When FileInformation is null, the result starts with a line break.
                    if (this.FileVersionInformation != null)
                    {
                        // Подробная информация о модуле
                        details = String.Format("{0}\r\nComments: {1}\r\nCompanyName: {2}" +
                                                                  "\r\nFileDescription: {3}" +
                                                                  "\r\nFileVersion: {4}" +
                                                                  "\r\nProductVersion: {5}" +
                                                                  "\r\nIsDebug: {6}" +
                                                                  "\r\nIsPatched: {7}" +
                                                                  "\r\nIsPreRelease: {8}" +
                                                                  "\r\nIsPrivateBuild: {9}" +
                                                                  "\r\nIsSpecialBuild: {10}" +
                                                                  "\r\nLanguage: {11}" +
                                                                  "\r\nLegalTrademarks: {12}" +
                                                                  "\r\nOriginalFilename: {13}" +
                                                                  "\r\nPrivateBuild: {14}" +
                                                                  "\r\nProductName: {15}" +
                                                                  "\r\nInternalName: {16}" +
                                                                  "\r\nSpecialBuild: {17}",
                                                    details,
                                                    this.FileVersionInformation.Comments,
                                                    this.FileVersionInformation.CompanyName,
                                                    this.FileVersionInformation.FileDescription,
                                                    this.FileVersionInformation.FileVersion,
                                                    this.FileVersionInformation.ProductVersion,
                                                    this.FileVersionInformation.IsDebug,
                                                    this.FileVersionInformation.IsPatched,
                                                    this.FileVersionInformation.IsPreRelease,
                                                    this.FileVersionInformation.IsPrivateBuild,
                                                    this.FileVersionInformation.IsSpecialBuild,
                                                    this.FileVersionInformation.Language,
                                                    this.FileVersionInformation.LegalTrademarks,
                                                    this.FileVersionInformation.OriginalFilename,
                                                    this.FileVersionInformation.PrivateBuild,
                                                    this.FileVersionInformation.ProductName,
                                                    this.FileVersionInformation.InternalName,
                                                    this.FileVersionInformation.SpecialBuild);
                    }
                }
                else
                {
                    // This text replaces any details while no successful collection has been made.
                    details = "Информация о модуле не получена";
                }

                return details;
            }
        }

        /// <summary>
        /// Команда собрать информацию об объекте компонента
        /// </summary>
        public bool CollectInformation()
        {
            // The flag is reset first so that a failed call reports not collected even after an
            // earlier success. Property values from that earlier call stay in place when a later
            // step fails.
            infoCollected = false;

            // получение объекта файла
            try
            {
                // A missing file raises FileNotFoundException here. That and any other failure
                // leave FileInformation unassigned by this call.
                this.FileVersionInformation = FileVersionInfo.GetVersionInfo(this.Name);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            // получение информации о свойствах файла
            try
            {
                // Creating a FileInfo does not check that the file exists, so this step fails only
                // on a malformed path.
                this.FileInformation = new FileInfo(this.Name);
            }
            catch (Exception)
            {
                return false;
            }

            infoCollected = true;
            return true;
        }

        /// <summary>
        /// Сравнить это с объектом объект, возвращает целое, которое указывает по порядку этот экземпляр будет в сортированной последовательности.
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <returns>Больше ноля, если этот длиннее, меньше ноля, если короче и равное нулю, если длина одинакова</returns>
        public int CompareFullNameLengthTo(Object obj)
        {
            // The default of 1 also stands for a null argument, an argument of another type, or a
            // null Name on either side. In those cases this instance is placed after the other.
            int result = 1;

            if (obj != null)
            {
                // выполнить сравнение только если объект того же типа
                if (obj is ComponentInfo)
                {
                    ComponentInfo cmpObj = obj as ComponentInfo;

                    if (this.Name != null && cmpObj.Name != null)
                    {
                        // Only the full Name lengths are compared. For example "C:\a.dll" (8
                        // characters) sorts before "C:\ab.dll" (9 characters) whatever the
                        // letters.
                        result = this.Name.Length.CompareTo(cmpObj.Name.Length);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Сравнить это с объектом объект, возвращает целое, которое указывает по порядку этот экземпляр будет в сортированной последовательности.
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <returns>Больше ноля, если этот значение больше чем другой, меньше ноля, если этот значение меньше чем другой и равное нулю, если номера равны</returns>
        public int CompareTo(Object obj)
        {
            int result = 1;

            if (obj != null)
            {
                // выполнить сравнение только если объект того же типа
                if (obj is ComponentInfo)
                {
                    ComponentInfo cmpObj = obj as ComponentInfo;
                    // This instance's Name must not be null or this throws. A null Name on the
                    // other side makes String.CompareTo return a positive value. The comparison is
                    // culture-sensitive, not ordinal.
                    result = this.Name.CompareTo(cmpObj.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Сравнить это с объектом объект, возвращает целое, которое указывает по порядку этот экземпляр будет в сортированной последовательности.
        /// </summary>
        /// <param name="x">Первый объект</param>
        /// <param name="y">Второй объект</param>
        /// <returns>Больше ноля, если этот значение больше чем другой, меньше ноля, если этот значение меньше чем другой и равное нулю, если номера равны</returns>
        public static int Compare(ComponentInfo x, ComponentInfo y)
        {
            // This static form fits a Comparison<ComponentInfo> delegate. A null on either side
            // gives 1 without calling CompareTo.
            int result = 1;

            if (x != null && y != null)
            {
                result = x.CompareTo(y);
            }
            
            return result;
        }

        /// <summary>
        /// Files are ordered before directories. Two files or two directories compare equal, so an
        /// unstable sort such as List.Sort may change their order within each group. A null
        /// argument gives 1.
        /// </summary>
        public static int CompareByDirectoryAttribute(ComponentInfo x, ComponentInfo y)
        {
            int result = 1;

            if (x != null && y != null)
            {
                if (x.IsDirectory && y.IsDirectory)
                {
                    result = 0;
                }
                else if (x.IsDirectory)
                {
                    result = 1;
                }
                else if (y.IsDirectory)
                {
                    result = -1;
                }
                else
                {
                    result = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// This is the reverse grouping: directories are ordered before files, with the same
        /// equal-within-group and null rules.
        /// </summary>
        public static int CompareByDirectoryAttributeAsc(ComponentInfo x, ComponentInfo y)
        {
            int result = 1;

            if (x != null && y != null)
            {
                if (x.IsDirectory && y.IsDirectory)
                {
                    result = 0;
                }
                else if (x.IsDirectory)
                {
                    result = -1;
                }
                else if (y.IsDirectory)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
            }

            return result;
        }
    }
}
