using System;
using System.Collections.Generic;

namespace Updater
{
    public class UpdateInfo : IComparable
    {
        /// <summary>
        /// Имя модуля, к которому применяется это обновление
        /// </summary>
        public String ModuleName { get; set; }
        /// <summary>
        /// Список обновлений
        /// </summary>
        public List<String> ModuleUpdateList { get; set; }
        /// <summary>
        /// Версия обновления
        /// </summary>
        public Version ModuleUpdateVersion { get; set; }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public UpdateInfo()
            : this(String.Empty)
        {
        }

        /// <summary>
        /// Конструктор по имени модуля
        /// </summary>
        /// <param name="moduleName"></param>
        public UpdateInfo(String moduleName)
        {
            ModuleName = moduleName;
            // The list starts empty, so entries can be added without a null check.
            ModuleUpdateList = new List<string>();
        }

        /// <summary>
        /// Сравнить это с объектом объект, возвращает целое, которое указывает по порядку этот экземпляр будет в сортированной последовательности.
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <returns>Больше ноля, если этот значение больше чем другой, меньше ноля, если этот значение меньше чем другой и равное нулю, если номера равны</returns>
        public int CompareTo(Object obj)
        {
            // A null or non-UpdateInfo argument keeps this value, so this instance sorts after it.
            int result = 1;

            if (obj != null)
            {
                // выполнить сравнение только если объект того же типа
                if (obj is UpdateInfo)
                {
                    UpdateInfo cmpObj = obj as UpdateInfo;

                    // Version's == operator compares by value, so equal versions fall through to
                    // ordering by module name.
                    if (this.ModuleUpdateVersion == cmpObj.ModuleUpdateVersion)
                    {
                        result = this.ModuleName.CompareTo(cmpObj.ModuleName);
                    }
                    else
                    {
                        // Version compares each component as a number, so 1.2 sorts before 1.10.
                        result = this.ModuleUpdateVersion.CompareTo(cmpObj.ModuleUpdateVersion);
                    }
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
        public static int Compare(UpdateInfo x, UpdateInfo y)
        {
            int result = 1;

            // The signature fits Comparison<UpdateInfo>. If either argument is null, the result
            // stays 1.
            if (x != null && y != null)
            {
                result = x.CompareTo(y);
            }

            return result;
        }
    }
}
