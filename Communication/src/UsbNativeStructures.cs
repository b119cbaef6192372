/*
 * Managed layouts for Windows SetupAPI and USB driver interop. The SetupAPI structs are filled by
 * the native calls in UsbUtilities. Fixed-size buffers are declared as ByValArray fields, so each
 * one marshals as an inline region of the stated length rather than as a pointer. Structs without
 * a layout attribute get sequential layout by default, and only the endpoint descriptor is packed
 * to one byte.
 */
namespace Communication
{
    using System;
    using System.Runtime.InteropServices;

    public static class UsbNativeStructures
    {
        /// <summary>
        /// SetupDiGetClassDevs returns this -1 handle, not zero, on failure, and the enumeration
        /// loop compares against it.
        /// </summary>
        public static IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// Declared as a class, so it marshals as a pointer without ref and the native call fills
        /// it in place. cbSize must hold Marshal.SizeOf of it, which is 32 in a 64-bit process
        /// (4+16+4 plus an 8-byte pointer) and 28 in a 32-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class SP_DEVICE_INTERFACE_DATA
        {
            public uint cbSize;
            public Guid InterfaceClassGuid;
            public uint Flags;
            public IntPtr Reserved;
        }

        /// <summary>
        /// The buffer structs differ only in inline length; InBuffer and ReadBuffer are both 4096
        /// bytes, since 0x1000 is 4096.
        /// </summary>
        public struct DescrBuffer
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] InBuffer1;
        }

        public struct EndPointBuffer
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
            public byte[] InBuffer1;
        }

        public struct InBuffer
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
            public byte[] InBuffer1;
        }

        public struct InConfBuffer
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] InBuffer1;
        }

        public struct ReadBuffer
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x1000)]
            public byte[] InBuffer1;
        }

        /// <summary>
        /// bInheritHandle is held as a 4-byte int, where nonzero means the handle is inheritable.
        /// </summary>
        public struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        /// <summary>
        /// cbSize must be set to Marshal.SizeOf of this struct before SetupDiEnumDeviceInfo runs.
        /// That is 32 in a 64-bit process, where the UIntPtr is aligned to offset 24, and 28 in a
        /// 32-bit one.
        /// </summary>
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public UIntPtr Reserved;
        }

        /// <summary>
        /// DescriptorType and DescriptorIndex are chars, but the U1 marshaling makes each one
        /// occupy a single byte natively.
        /// </summary>
        public struct USBIO_DESCRIPTOR_REQUEST
        {
            public UsbNativeConstants.UsbioRequestRecipient Recipient;
            [MarshalAs(UnmanagedType.U1)]
            public char DescriptorType;
            [MarshalAs(UnmanagedType.U1)]
            public char DescriptorIndex;
            [MarshalAs(UnmanagedType.U2)]
            public ushort LanguageId;
        }

        public struct USBIO_INTERFACE_SETTING
        {
            public ushort InterfaceIndex;
            public ushort AlternateSettingIndex;
            public uint MaximumTransferSize;
        }

        /// <summary>
        /// InterfaceList is an inline array of 0x20 (that is, 32) interface settings, each 8 bytes,
        /// placed after the two ushort counts.
        /// </summary>
        public struct USBIO_SET_CONFIGURATION
        {
            public ushort ConfigurationIndex;
            public ushort NbOfInterfaces;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x20)]
            public USBIO_INTERFACE_SETTING[] InterfaceList;
        }

        /// <summary>
        /// Field order follows the standard USB configuration descriptor. The single ushort already
        /// falls on an even offset, 2.
        /// </summary>
        public struct USB_CONFIGURATION_DESCRIPTOR
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte bLength;
            [MarshalAs(UnmanagedType.U1)]
            public byte bDescriptorType;
            public ushort wTotalLength;
            [MarshalAs(UnmanagedType.U1)]
            public byte bNumInterfaces;
            [MarshalAs(UnmanagedType.U1)]
            public byte bConfigurationValue;
            [MarshalAs(UnmanagedType.U1)]
            public byte iConfiguration;
            [MarshalAs(UnmanagedType.U1)]
            public byte bmAttributes;
            [MarshalAs(UnmanagedType.U1)]
            public byte MaxPower;
        }

        /// <summary>
        /// Nine single-byte fields in the order of the standard USB interface descriptor, so the
        /// layout has no padding between them.
        /// </summary>
        public struct USB_INTERFACE_DESCRIPTOR
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte bLength;
            [MarshalAs(UnmanagedType.U1)]
            public byte bDescriptorType;
            [MarshalAs(UnmanagedType.U1)]
            public byte bInterfaceNumber;
            [MarshalAs(UnmanagedType.U1)]
            public byte bAlternateSetting;
            [MarshalAs(UnmanagedType.U1)]
            public byte bNumEndpoints;
            [MarshalAs(UnmanagedType.U1)]
            public byte bInterfaceClass;
            [MarshalAs(UnmanagedType.U1)]
            public byte bInterfaceSubClass;
            [MarshalAs(UnmanagedType.U1)]
            public byte bInterfaceProtocol;
            [MarshalAs(UnmanagedType.U1)]
            public byte iInterface;
        }

        /// <summary>
        /// Pack=1 gives the 7-byte standard endpoint descriptor: wMaxPacketSize sits at offset 4
        /// and bInterval at 6. Without packing, the struct would be padded to 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct UsbEndpointDescriptor
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte bLength;
            [MarshalAs(UnmanagedType.U1)]
            public byte bDescriptorType;
            [MarshalAs(UnmanagedType.U1)]
            public byte bEndpointAddress;
            [MarshalAs(UnmanagedType.U1)]
            public byte bmAttributes;
            [MarshalAs(UnmanagedType.U2)]
            public ushort wMaxPacketSize;
            [MarshalAs(UnmanagedType.U1)]
            public byte bInterval;
        }

        /// <summary>
        /// Two packed endpoint descriptors inline make 14 bytes, the same length as EndPointBuffer.
        /// </summary>
        public struct UsbEndpointDescriptorArray
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
            public UsbNativeStructures.UsbEndpointDescriptor[] EndPoints;
        }

        public struct UsbioBindPipe
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte EndpointAddress;
        }

        /// <summary>
        /// Follows the WinUSB pipe information layout; PipeId carries the endpoint address, whose
        /// top bit UsbEndpointDirectionIn tests.
        /// </summary>
        public struct WINUSB_PIPE_INFORMATION
        {
            public UsbNativeConstants.UsbdPipeType PipeType;
            public byte PipeId;
            public ushort MaximumPacketSize;
            public byte Interval;
        }
    }
}
