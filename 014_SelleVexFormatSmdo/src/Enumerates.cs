using System;

namespace SelleVex.FormatSmdo
{
    public enum TaskRegKind
    {
        /// <summary>
        /// для задания не зарегистрированного в передающей организации
        /// </summary>
        для_задания_не_зарегистрированного_в_передающей_организации = 0,

        /// <summary>
        /// для задания зарегистрированного в передающей организации
        /// </summary>
        для_задания_зарегистрированного_в_передающей_организации = 1
    }

    public enum TaskCopyKind
    {
        /// <summary>
        /// для задания из передающей организации
        /// </summary>
        для_задания_из_передающей_организации = 0,

        /// <summary>
        /// для копии задания, направленного в передающую организацию
        /// </summary>
        для_копии_задания_направленного_в_передающую_организацию = 1
    }

    public enum FlagKind
    {
        /// <summary>
        /// Открытый
        /// </summary>
        открытый = 0,
       
        /// <summary>
        /// Секретный
        /// </summary>
        секретный = 1,
    }

    /// <summary>
    /// Признак ответственного исполнителя
    /// </summary>
    public enum InResponsibleKind30
    {
        Соисполнитель = 0,
        ОтветственныйИсполнитель = 1
    }

    /// <summary>
    /// Тип уведомления
    /// </summary>
    public enum AckType
    {
        /// <summary>
        /// О доставке
        /// </summary>
        AboutDelivery = 1,

        /// <summary>
        /// О регистрации
        /// </summary>
        AboutRegistration,

        /// <summary>
        /// ЗАРЕЗЕРВИРОВАНО
        /// </summary>
        [Obsolete("ЗАРЕЗЕРВИРОВАНО", true)]
        Reserved,
        
        /// <summary>
        /// Произвольное уведомление
        /// </summary>
        Custom
    }

    /// <summary>
    /// Признак коллективного обращения
    /// </summary>
    public enum CollectivityKind
    {
        /// <summary>
        /// Неколлективное обращение
        /// </summary>
        НеКоллективное = 0,
        
        /// <summary>
        /// Коллективное обращение
        /// </summary>
        Коллективное = 1
    }

    public enum DocumentZoneType
    {
        /// <summary>
        /// Исходящий
        /// </summary>
        Исходящий = 0,
        
        /// <summary>
        /// Входящий
        /// </summary>
        Входящий = 1,
        
        /// <summary>
        /// Внутренний
        /// </summary>
        Внутренний = 2
    }

    public interface IReferredsContainer
    {
        System.Collections.Generic.List<InReferred30> Referreds { get; }
    }

    public enum EcontactKind
    {

        Прочее,
        РабочийТелефон,
        ДомашнийТелефон,
        МобильныйТелефон,
        Факс,
        АдресЭлектроннойПочты,
        АдресWebСайта,
    }
    public enum MsgAckNowKind
    {
        НетНеобходимости,
        ТолькоПриОшибке,
        Необходимо
    }

    public enum AddTypeKind
    {
        _0_ПриложениеДокумента,
        _1_ИнформационноСправочныйХарактер,
        _2_СсылкиНаДругиеДокументы
    }

    public enum DeliveryTypeKind
    {
        поступивших_не_по_АисМв,
        поступивших_по_АисМв,
    }
}
