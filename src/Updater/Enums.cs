using System;

namespace Updater
{
    /// <summary>
    /// тип элемента дерева конфигурации
    /// </summary>
    public enum ProductTreeElementType
    {
        Unknown,//неизвестный
        Product, //продукт
        Assembly,//сборка продукта
        UpdateList,//список обновлений сборки
        Module,//модуль обновления
        Update,//обновление
        ComponentList,// список компонентов сборки
        Component //компонент
    }

    /// <summary>
    /// тип состояния компонента
    /// </summary>
    public enum ComponentStatus
    {
        /// <summary>
        /// Unknown is the default value of a field of this type. GetComponentList returns null when
        /// it meets it during merging.
        /// </summary>
        Unknown,//состояние компонента неизвестно
        Equal,//компонент не изменился относительно указанной версии
        /// <summary>
        /// GetComponentList requires every component of the first assembly to have this status, and
        /// returns null otherwise.
        /// </summary>
        Added,//компонент добавлен относительно указанной версии
        Modified,//компонент изменен относительно указанной версии
        /// <summary>
        /// A component removed and later added again is merged back as Modified.
        /// </summary>
        Removed//компонент удален относительно указанной версии
    }

    /// <summary>
    /// The values are separate bits so a visibility filter can combine them, e.g. Release | Test is
    /// 3. No name has the value 0, so an empty combination has no name.
    /// </summary>
    [Flags]
    public enum AssemblyType// тип сборки - тестовый, связанный с разработкой выпуска, релизный для пользователя, плохой (с ошибками)
    {
        Test = 0x0001,//тестовая сборка
        Release = 0x0002,//релизная сборка
        Undesirable = 0x0004//плохая сборка
    }

    public enum UpdateProcessCommand//доступные команды для обновления
    {
        Begin,//начать обновление
        SelectTargetVersion,//выбрать версию
        Cancel//отменить
    }
    /// <summary>
    /// доступные состояния элементов управления для обновления
    /// </summary>
    public enum UpdatingControlsState
    {
        None,//состояние не определено
        ReadyToUpdate,//готов к  обновлению
        ProcessSupportsCancellation,//процесс поддерживает прерывание без последствий(загрузка UpdateList)
        ProcessWithoutCancellation//процесс не поддерживает прерывание
    }

    public enum CompressingType //тип компрессии
    {
        Zip,//zip
        Rar,//rar
        None//не сжат
    }

    public enum ExportingControlsState     //доступные состояния для окна настроек формирования 
    {
        None,//неопределенное
        ReadyToExport,//готов к формированию
        ProcessSupportsCancellation,//процесс поддерживает прерывание без последствий (копирование в папку - отсутствие возможности компрессии)
        ProcessWithoutCancellation//процесс не поддерживает прерывание с сохранением доступа к файлам
    }
}
