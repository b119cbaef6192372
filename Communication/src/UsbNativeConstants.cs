namespace Communication
{
    /// <summary>
    /// Numeric values handed to Windows and USBIO driver calls. They must equal the native values,
    /// so do not renumber or reorder.
    /// </summary>
    public static class UsbNativeConstants
    {
        #region CONSTANTS
        public const int UsbConfigurationDescriptorType = 2;
        #endregion

        #region Methods for I/O control codes
        private const uint MethodBuffered = 0;
        private const uint MethodOutDirect = 2;

        /// <summary>
        /// Used to construct I/O control codes.
        /// </summary>
        /// <param name="deviceType">DeviceType parameter from IoControlCode function</param>
        /// <param name="function">Function parameter from IoControlCode function</param>
        /// <param name="method">Method parameter from IoControlCode function</param>
        /// <param name="access">Access parameter from IoControlCode function</param>
        /// <returns>I/O control code</returns>
        private static uint CtlCode(uint deviceType, uint function, uint method, uint access)
        {
            // Windows control-code layout: device type in bits 16-31, access in 14-15, function in
            // 2-13 and method in 0-1. The function must therefore fit in 12 bits.
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }

        /// <summary>
        /// Used to construct I/O control codes.
        /// </summary>
        /// <param name="function">Function parameter from IoControlCode function</param>
        /// <param name="method">Method parameter from IoControlCode function</param>
        /// <returns>I/O control code</returns>
        private static uint UsbioIoctlCode(uint function, uint method)
        {
            // Function numbers start at 2048, the vendor-defined range. Example for
            // SetConfiguration: (32916 << 16) | ((2048 + 9) << 2) | 0 = 0x80942024. GetDescriptor
            // gives 0x80942006 and BindPipe gives 0x80942078.
            return CtlCode(FileDeviceUsbio, UsbioIoctlBase + function, method, FileAnyAccess);
        }
        #endregion

        #region Constants for I/O control codes

        private const uint UsbioIoctlBase = 2048;
        private const uint FileAnyAccess = 0x00000000;
        private const uint FileDeviceUsbio = 32916;
        #endregion

        /// <summary>
        /// I/O control code for UsbioSetConfiguration function
        /// </summary>
        public static uint IoctlUsbioSetConfiguration = UsbioIoctlCode(9, MethodBuffered);

        /// <summary>
        /// I/O control code for UsbioGetDescriptor function
        /// </summary>
        public static uint IoctlUsbioGetDescriptor = UsbioIoctlCode(1, MethodOutDirect);

        /// <summary>
        /// I/O control code for UsbioBindPipe function
        /// </summary>
        public static uint IoctlUsbioBindPipe = UsbioIoctlCode(30, MethodBuffered);

        /// <summary>
        /// The implicit values 0 to 3 follow declaration order and must match the native enum.
        /// </summary>
        public enum UsbdPipeType
        {
            UsbdPipeTypeControl,
            UsbdPipeTypeIsochronous,
            UsbdPipeTypeBulk,
            UsbdPipeTypeInterrupt
        };

        public enum PolicyType
        {
            ShortPacketTerminate = 1,
            AutoClearStall = 2,
            PipeTransferTimeout = 3,
            IgnoreShortPackets = 4,
            AllowPartialReads = 5,
            AutoFlush = 6,
            RawIo = 7,
        }

        public enum UsbioRequestRecipient
        {
            RecipientDevice = 0,
            RecipientInterface = 1,
            RecipientEndpoint = 2,
            RecipientOther = 3,
            /// <summary>
            /// This oversized member keeps the native enum 32 bits wide.
            /// </summary>
            RecipientForce32BitEnum = 2000000000
        }

        #region Global error codes
        public static int ErrorNoMoreFiles = 259;
        #endregion

        public const int UsbioMaxInterfaces = 32;

		public static int LineLen = 256;

        #region constants from setupapi.h file
        /// <summary>
        /// Return only the device that is associated with the system default device interface, if one is set, for the specified device interface classes.
        /// </summary>
        public static int DigcfDefault = 0x00000001;

        /// <summary>
        /// Return only devices that are currently present in a system.
        /// </summary>
        public static uint DigcfPresent = 0x00000002;

        /// <summary>
        /// Return a list of installed devices for all device setup classes or all device interface classes.
        /// </summary>
        public static int DigcfAllclasses = 0x00000004;

        /// <summary>
        /// Return only devices that are a part of the current hardware profile.
        /// </summary>
        public static int DigcfProfile = 0x00000008;

        /// <summary>
        /// Return devices that support device interfaces for the specified device interface classes. This flag must be set in the Flags parameter if the Enumerator parameter specifies a device instance ID.
        /// </summary>
        public static uint DigcfDeviceinterface = 0x00000010;

        public static long UsbioErrSuccess = 0x00000000;

        /// <summary>
        /// The device interface is active (enabled). 
        /// </summary>
        public static int SpintActive = 0x00000001;

        /// <summary>
        /// The device interface is the current default for the specified interface class.
        /// </summary>
        public static int SpintDefault = 0x00000002;

        /// <summary>
        /// The device interface is removed.
        /// </summary>
        public static int SpintRemoved = 0x00000004;
        #endregion

        #region FILE_ATTRIBUTE Constants from WinNT.h
        /// <summary>
        /// A file that does not have other attributes set. This attribute is valid only if used alone.
        /// </summary>
        public const uint FileAttributeNormal = 0x00000080;

        /// <summary>
        /// A handle opened with this flag can have I/O calls return ErrorIoPending and finish
        /// later.
        /// </summary>
        public const int FileFlagOverlapped = 0x40000000;

        public const ushort FileShareRead = 0x00000001;

        public const ushort FileShareWrite = 0x00000002;

        public const ushort FileShareNone = 0x00000000;

        public const uint GenericRead = 0x80000000;

        public const uint GenericWrite = 0x40000000;

        public const uint OpenExisting = 3;
        #endregion

        #region Wait constants
        /// <summary>
        /// 0xFFFFFFFF is the Win32 wait value meaning no timeout.
        /// </summary>
        public static uint INFINITE = 0xFFFFFFFF;
        #endregion
 
        #region Decoder constants

        public const int DefaultSize = 4096;
        #endregion

        #region USBIO Constants
        public static int BufferSize = 4096;
        /// <summary>
        /// Endpoint descriptor fields (USB specification): transfer type in bmAttributes bits 0-1,
        /// direction in bEndpointAddress bit 7.
        /// </summary>
        public const int UsbioEndpointTypeMask = 0x03, UsbioEndpointTypeBulk = 0x02, UsbioEndpointDirectionMask = 0x80;
        /// <summary>
        /// This is the 32-bit code 0xE0001008 sign-extended to 64 bits, so a comparison only
        /// matches a value widened the same way.
        /// </summary>
        public static ulong UsbioErrAlreadyBound = 0xFFFFFFFFE0001008;
        public static long UsbioErrInvalidDescriptor = 0xE0001108;
        public static long UsbioErrEndpointHalted = 0xE0000030;
        public static long WaitTimeout = 0x00000102;
        public static long ErrorIoPending = 997;

        #region Defaults for UsbioSetConfiguration
        /// <summary>
        /// Defaults: configuration index 0, one interface (number 0, alternate setting 0) and a
        /// 4096-byte transfer size.
        /// </summary>
        public const ushort ConfigIndex = 0;
        public const int ConfigNbOfInterfaces = 1;
        public const int ConfigInterface = 0;
        public const int ConfigAltSetting = 0;
        public const int ConfigTranSize = 4096;
        public static uint ErrAlreadyConfigured = 0xE0001005;
        #endregion
        #endregion


    }
}
