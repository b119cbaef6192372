/*
 * Lists serial driver kinds, some of them labelled with a localized display attribute.
 */
namespace Utilities
{
    using LocalResources;

    public enum SerialDriver
    {
        [LocalizedEnum("USB->SER")]
        Jgusbser = 0, 

        [LocalizedEnum("USB->SER")]
        Usbser = 1,

        [LocalizedEnum("")]
        Serial = 2,
        
        [LocalizedEnum("Bluetooth")]
        Bluetooth = 3,

        [LocalizedEnum("FTDI")]
        Ftdi = 4, 

        [LocalizedEnum("FTDI-Serial")]
        FtdiSerial = 5,
        /// <summary>
        /// Unassigned members continue counting from 5, so Usb is 6 and UsbSerial is 13.
        /// </summary>
        Usb,
        NetDriver,
        BuiltInUsb,
        CP210xBLT,
        FtdiSer2k,
        FtdiSer2kCdc,
        UsbGps,
        UsbSerial
    }
}
