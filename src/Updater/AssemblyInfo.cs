using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Updater
{
    /// <summary>
    /// Класс  описывает переключаемые варианты сборки продукта
    /// </summary>
    public class AssemblyInfo : System.IComparable
    {
        /// <summary>
        /// список обновлений
        /// </summary>
        public List<UpdateInfo> UpdateList
        {
            get;
            set;
        }

        /// <summary>
        /// список компонентов
        /// </summary>
        public List<ComponentInfo> ComponentList
        {
            get;
            set;
        }

        /// <summary>
        /// версия выпуска
        /// </summary>
        public System.Version AssemblyVersion
        {
            get;
            set;
        }

        public string ProductType
        {
            get;
            set;
        }

        /// <summary>
        /// относительный путь к каталогу со сборкой (например, Folder1, folder2\\release)
        /// </summary>
        public string Location
        {
            get;
            set;
        }

        /// <summary>
        /// Описание выпуска, примечания R&D
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Тип сборки, представляемой файлом AssemblyInfo
        /// </summary>
        public AssemblyType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Конструктор класса, описывает переключаемые варианты сборки продукта
        /// </summary>
        public AssemblyInfo()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Конструктор класса, описывает переключаемые варианты сборки продукта
        /// </summary>
        /// <param name="description"></param>
        public AssemblyInfo(string description)
        {
            this.Description = description;
            this.UpdateList = new List<UpdateInfo>();
            this.ComponentList = new List<ComponentInfo>();
        }

        /// <summary>
        /// очищает коллекции
        /// </summary>
        public void Clear()
        {
            this.UpdateList.Clear();
            this.ComponentList.Clear();
        }

        /// <summary>
        /// больше объект или меньше
        /// </summary>
        public int CompareTo(object obj)
        {
            int compareResult = 1;//считаем, что объект больше

            if (null != obj && obj is AssemblyInfo)
            {
                AssemblyInfo assemblyInfo = obj as AssemblyInfo;

                compareResult = assemblyInfo.AssemblyVersion.CompareTo(AssemblyVersion);
            }

            return compareResult;
        }

        /// <summary>
        /// сравнить
        /// </summary>
        public static int Compare(AssemblyInfo x, AssemblyInfo y)
        {
            int compareResult = 1;

            if (null != x && null != y)
            {
                compareResult = x.CompareTo(y);
            }

            return compareResult;
        }

        /// <summary>
        /// синхронизировать
        /// </summary>
        /// <param name="ComparisonAssembly"></param>
        /// <returns></returns>
        public AssemblyInfo SynchronizeComponentList(AssemblyInfo ComparisonAssembly)
        {
            if (null == ComponentList)
            {
                return null;
            }

            if (null == ComparisonAssembly)
            {
                return null;
            }

            if (null == ComparisonAssembly.ComponentList)
            {
                return null;
            }

            foreach (ComponentInfo componentInfo in this.ComponentList)
            {
                componentInfo.Status = ComponentStatus.Added;
            }

            foreach (ComponentInfo componentInfo in ComparisonAssembly.ComponentList)
            {
                componentInfo.Status = ComponentStatus.Removed;
            }

            for (int thisIndex = 0; thisIndex < this.ComponentList.Count; thisIndex++)
                for (int compIndex = 0; compIndex < ComparisonAssembly.ComponentList.Count; compIndex++)
                {
                    if (ComparisonAssembly.ComponentList[compIndex].RelativeName == this.ComponentList[thisIndex].RelativeName)
                    {
                        if (ComparisonAssembly.ComponentList[compIndex].Hash == this.ComponentList[thisIndex].Hash)
                        {
                            this.ComponentList[thisIndex].Status = ComponentStatus.Equal;
                            ComparisonAssembly.ComponentList[compIndex].Status = ComponentStatus.Equal;
                        }
                        else
                        {
                            this.ComponentList[thisIndex].Status = ComponentStatus.Modified;
                            ComparisonAssembly.ComponentList[compIndex].Status = ComponentStatus.Modified;
                        }
                    }
                }

            return ComparisonAssembly;
        }
    }

    /// <summary>
    /// Класс  описывает переключаемые варианты сборки продукта
    /// </summary>
    public class AssemblyInfoCollection
    {
        /// <summary>
        /// массив AssemblyInfo
        /// </summary>
        public List<AssemblyInfo> AssemblyList
        {
            get;
            set;
        }

        /// <summary>
        /// последняя (наибольшая) версия
        /// </summary>
        public System.Version LatestVersion
        {
            get;
            set;
        }

        /// <summary>
        /// количество элементов коллекции
        /// </summary>
        public int Count
        {
            get
            {
                return AssemblyList.Count;
            }
        }

        /// <summary>
        /// Конструктор класса, описывает переключаемые варианты сборки продукта
        /// </summary>
        public AssemblyInfoCollection()
        {
            AssemblyList = new List<AssemblyInfo>();
        }

        /// <summary>
        /// очищает коллекции
        /// </summary>
        public void Clear()
        {
            AssemblyList.Clear();
        }

        /// <summary>
        /// индексатор
        /// </summary>
        /// <param name="index">параметр индексатора</param>
        public AssemblyInfo this[int index]
        {
            get
            {
                if (0 > index || this.AssemblyList.Count <= index)
                {
                    throw new System.ArgumentOutOfRangeException(string.Format("Индекс требуемого элемента {0} выходит из допустимого диапазона.\r\nИндекс должен быть больше нуля и меньше количества элементов коллекции {1}", index, AssemblyList.Count));
                }
                return AssemblyList[index];
            }
            set
            {
                if (0 > index || this.AssemblyList.Count <= index)
                {
                    throw new System.ArgumentOutOfRangeException(string.Format("Индекс требуемого элемента {0} выходит из допустимого диапазона.\r\nИндекс должен быть больше нуля и меньше количества элементов коллекции {1}", index, AssemblyList.Count));
                }
                AssemblyList[index] = value;
            }
        }

        /// <summary>
        /// получить AssemblyInfo  по версии
        /// </summary>
        /// <param name="releaseVersion">параметр индексатора - версия выпуска</param>
        public AssemblyInfo this[System.Version releaseVersion]
        {
            get
            {
                if (null == releaseVersion) return null;

                for (int index = 0; index < AssemblyList.Count; index++)
                    if (releaseVersion == AssemblyList[index].AssemblyVersion) return AssemblyList[index];

                return null;
            }
            set
            {
                if (null == releaseVersion) return;

                for (int index = 0; index < AssemblyList.Count; index++)
                    if (releaseVersion == AssemblyList[index].AssemblyVersion)
                        AssemblyList[index] = value;
            }
        }

        /// <summary>
        ///получить список обновлений от  указанной версии 
        /// </summary>
        /// <param name="currentVersion">указанная версия</param>
        /// <returns>требуемый для обновления список обновлений</returns>
        public List<UpdateInfo> GetUpdateList(System.Version currentVersion)
        {
            List<UpdateInfo> updateList = new List<UpdateInfo>();

            if (null != currentVersion)
            {
                foreach (var assemblyInfo in AssemblyList)
                {
                    if (currentVersion < assemblyInfo.AssemblyVersion)
                    {
                        updateList.AddRange(assemblyInfo.UpdateList);
                    }
                }
            }
            else
            {
                foreach (var assemblyInfo in AssemblyList)
                {
                    updateList.AddRange(assemblyInfo.UpdateList);
                }
            }

            updateList.Sort();

            return updateList;
        }

        /// <summary>
        /// формирует текущий(требуемый) список компонентов для указанной версии
        /// </summary>
        /// <param name="currentVersion">указанная версия (null - полная переинсталляция)</param>
        /// <returns>текущий(требуемый) список компонентов</returns>
        public List<ComponentInfo> GetComponentList(System.Version currentVersion)
        {
            List<ComponentInfo> componentInfoList = new List<ComponentInfo>();

            if (null == componentInfoList)
            {
                return null;
            }

            if (0 == this.AssemblyList.Count)
            {
                return componentInfoList;
            }

            if (null == currentVersion || currentVersion < AssemblyList[0].AssemblyVersion)
            {
                componentInfoList = AssemblyList[0].ComponentList.ConvertAll(component => component.Clone());
                foreach (var component in componentInfoList)
                {
                    if (component.Status != ComponentStatus.Added)//при первой установке все компоненты должны быть признаны "не опознанными"
                    {
                        return null;
                    }
                }

                for (int assemblyIndex = 1; assemblyIndex < AssemblyList.Count; assemblyIndex++)
                {
                    if (AssemblyList[assemblyIndex].AssemblyVersion <= AssemblyList[assemblyIndex - 1].AssemblyVersion)
                    {
                        return null;
                    }

                    foreach (var component in AssemblyList[assemblyIndex].ComponentList)
                    {
                        int componentIndex = -1;

                        for (int index = 0; index < componentInfoList.Count; index++)
                        {
                            if (componentInfoList[index].RelativeName == component.RelativeName)
                            {
                                componentIndex = index;
                                break;
                            }
                        }

                        if (-1 == componentIndex)
                        {
                            if (ComponentStatus.Added == component.Status)
                            {
                                componentInfoList.Add(component.Clone());
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            switch (componentInfoList[componentIndex].Status)
                            {
                                case ComponentStatus.Added:
                                case ComponentStatus.Modified:
                                    {
                                        if (ComponentStatus.Modified == component.Status)
                                        {
                                            componentInfoList[componentIndex].Status = ComponentStatus.Modified;
                                            componentInfoList[componentIndex].ComponentVersion = component.ComponentVersion;
                                            componentInfoList[componentIndex].Hash = component.Hash;
                                        }
                                        else if (ComponentStatus.Removed == component.Status)
                                        {
                                            componentInfoList.RemoveAt(componentIndex);
                                        }
                                        else
                                        {
                                            return null;
                                        }
                                    }break;
                                default:
                                    return null;
                            }
                        }
                    }
                }

                return componentInfoList;//нашли все отличия от нулевой версии
            }

            if (currentVersion >= LatestVersion)
            {
                return componentInfoList;
            }

            int currentAssemblyIndex = -1;

            for (int index = 0; index < AssemblyList.Count - 1; index++)
            {
                if (AssemblyList[index].AssemblyVersion == currentVersion)
                {
                    currentAssemblyIndex = index;
                    break;
                }
            }

            if (-1 == currentAssemblyIndex)
            {
                return null;
            }

            componentInfoList = AssemblyList[currentAssemblyIndex + 1].ComponentList.ConvertAll(component => component.Clone());

            for (int assemblyIndex = currentAssemblyIndex + 2; assemblyIndex < AssemblyList.Count; assemblyIndex++)
            {
                foreach (var component in AssemblyList[assemblyIndex].ComponentList)
                {
                    int componentIndex = -1;

                    for (int index = 0; index < componentInfoList.Count; index++)
                    {
                        if (componentInfoList[index].RelativeName == component.RelativeName)
                        {
                            componentIndex = index;
                            break;
                        }
                    }

                    if (-1 == componentIndex)
                    {
                        if (ComponentStatus.Added == component.Status ||
                            ComponentStatus.Modified == component.Status ||
                            ComponentStatus.Removed == component.Status)
                        {
                            componentInfoList.Add(component.Clone());
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        switch (componentInfoList[componentIndex].Status)
                        {
                            case ComponentStatus.Added:
                            case ComponentStatus.Modified:
                                {
                                    if (ComponentStatus.Modified == component.Status)
                                    {
                                        componentInfoList[componentIndex].ComponentVersion = component.ComponentVersion;
                                        componentInfoList[componentIndex].Hash = component.Hash;
                                    }
                                    else if (ComponentStatus.Removed == component.Status)
                                    {
                                        componentInfoList.RemoveAt(componentIndex);
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                } break;
                            case ComponentStatus.Removed:
                                {
                                    if (ComponentStatus.Added == component.Status)
                                    {
                                        componentInfoList[componentIndex].Status = ComponentStatus.Modified;
                                        componentInfoList[componentIndex].ComponentVersion = component.ComponentVersion;
                                        componentInfoList[componentIndex].Hash = component.Hash;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                } break;
                            default:
                                return null;
                        }
                    }
                }
            }
            return componentInfoList;
        }
    }
}
