using Communication.Radio;
using NetInterfaces;
using Utilities;

namespace Controllers.Modem
{
    /// <summary>
    /// Read-only modem information shown in the UI.
    /// </summary>
    public interface IModem
    {
        ModemType Model { get; }
        /// <summary>
        /// Информация о МК модема: ModemMeta, ownAddr, uuid
        /// </summary>
        ModemStaticInfo McuInfo { get; }
        /// <summary>
        /// Информация о радиомодуле: RadioMeta, ownAddr, uuid
        /// </summary>
        ModemStaticInfo RadioInfo { get; }
        /// <summary>
        /// Собственный адрес модема
        /// </summary>
        string OwnAdrress { get; }

        string ModemInfoTitle { get; }
        string McuExt { get; }
        string AwMcuExt { get; }
        /// <summary>
        /// The update flags report whether the microcontroller or the radio can take newer
        /// firmware.
        /// </summary>
        bool McuAwUpdateAvailable { get; }
        bool McuUpdateAvailable { get; }
        bool FwUpdateAvailable { get; }
        bool IsMcu { get; }
        string Route { get; }
        /// <summary>
        /// Текущий порт модема — только для строки состояния
        /// </summary>
        string CurPort { get; }
        /// <summary>
        /// Скорость радиоканала — только для строки состояния
        /// </summary>
        string Rs { get; }
        string JRadioModemType { get; }
        string McuVer { get; }

        /// <summary>
        /// Id of the microcontroller, separate from the radio's id in RadioInfo.
        /// </summary>
        UUID McuUuid { get; }

        bool IsSwitchedRadio { get; }
        string SwitchType { get;}

        bool BltModeOn { get; }

        string DestAddr { get; }
        DataInterface DataInterface { get; }

        string ModemDefaultName { get; }
    }
}
