/*
 * Enumerates present USB devices through SetupAPI and filters them by vendor ID text.
 * GetAvailableUsbReceiversByGuid replaces the shared PresentDevicesList and fills it once per
 * interface GUID. For each GUID, GetAvailableUsbReceivers walks a device-information set index by
 * index and maps each device instance ID to an interface path. The result then keeps the IDs that
 * contain any given vendor string. Scanning also records the IDs found under one GUID in a private
 * list that IsUsbIo checks; that list is never cleared.
 */
namespace Communication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    public static class UsbUtilities
    {
        private static List<string> _usbIoDevices;
        public static IDictionary<string, string> PresentDevicesList;

        /// <summary>
        /// Returns true only after a scan has recorded the ID. A null or empty ID throws
        /// ArgumentNullException, even when the string is empty rather than null.
        /// </summary>
        public static bool IsUsbIo(string receiverId)
        {
            if (string.IsNullOrEmpty(receiverId))
                throw new ArgumentNullException("receiverId");
            return _usbIoDevices != null && _usbIoDevices.Contains(receiverId);
        }

        /// <summary>
        /// Returns the interface path of the dev-th interface of the given class in the set, or an
        /// empty string if either SetupAPI call fails. It uses a two-call pattern: a size query
        /// with no buffer, then the detail call into a buffer of that size.
        /// </summary>
        public static string GetDevicePath(IntPtr hwDeviceInfo, Guid giud, uint dev)
        {
            IntPtr ptrGiud = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
            Marshal.StructureToPtr(giud, ptrGiud, true);
            UsbNativeStructures.SP_DEVICE_INTERFACE_DATA mDeviceInterfaceData = new UsbNativeStructures.SP_DEVICE_INTERFACE_DATA();
            mDeviceInterfaceData.cbSize = (uint)Marshal.SizeOf(mDeviceInterfaceData);

            if (!UsbNativeUtilities.SetupDiEnumDeviceInterfaces(hwDeviceInfo, IntPtr.Zero, ref giud, dev, mDeviceInterfaceData))
            {
                Marshal.FreeHGlobal(ptrGiud);
                return string.Empty;
            }
            else
            {
                // The first detail call returns no data; only mRequiredSize is used from it, which
                // covers the cbSize header plus the path.
                uint mRequiredSize;
                // Get the buffer size
                UsbNativeUtilities.SetupDiGetDeviceInterfaceDetail(hwDeviceInfo, mDeviceInterfaceData, IntPtr.Zero, 0, out mRequiredSize, IntPtr.Zero);

                IntPtr pDetail = Marshal.AllocHGlobal((int)mRequiredSize);
                // cbSize is the fixed header size, not the buffer size. It is 8 in a 64-bit
                // process because of padding, and 4 plus the character size in a 32-bit one, for
                // example 6 with two-byte characters. The conditional binds as 8 or (4 + size).
                Marshal.WriteInt32(pDetail, Environment.Is64BitProcess ? 8 : 4 + Marshal.SystemDefaultCharSize);// trick the API to work (please see http://uvnc.com/pcbsd/usb/usbhid.html for more detail about this trick)

                uint mDetailSize = mRequiredSize;
               
                bool bResult = UsbNativeUtilities.SetupDiGetDeviceInterfaceDetail(hwDeviceInfo, mDeviceInterfaceData, pDetail,
                                                                             mDetailSize, out mRequiredSize, IntPtr.Zero);

                if (bResult == false)
                {
                    Marshal.FreeHGlobal(pDetail);
                    Marshal.FreeHGlobal(ptrGiud);
                    return string.Empty;
                }

                // The path starts right after the 4-byte cbSize field in both process widths.
                // PtrToStringAuto reads it with the platform character set up to the terminator.
                string mDevicePath = Marshal.PtrToStringAuto(new IntPtr(pDetail.ToInt64() + 4));
                Marshal.FreeHGlobal(pDetail);
                Marshal.FreeHGlobal(ptrGiud);

                return mDevicePath;
            }
        }

        /// <summary>
        /// Bit 7 (mask 128) of an endpoint address gives its direction: 0x81 returns true here, and
        /// 0x01 returns false.
        /// </summary>
        public static bool UsbEndpointDirectionIn(int addr)
        {
            return ((addr & 128) == 128);
        }

        /// <summary>
        /// The exact complement of UsbEndpointDirectionIn; for example, 0x02 counts as out.
        /// </summary>
        public static bool UsbEndpointDirectionOut(int addr)
        {
            return ((addr & 128) == 0);
        }

        /// <summary>
        /// Adds each present device of the interface class to devicesList, keyed by device instance
        /// ID with its interface path as the value. Every visited ID is also passed to
        /// AddToCorrespondDriverList.
        /// </summary>
        public static void GetAvailableUsbReceivers(IDictionary<string, string> devicesList, Guid usbInterfaceGuid)
        {
            IntPtr securityAttr = IntPtr.Zero;
            uint dwFlags = UsbNativeConstants.DigcfDeviceinterface | UsbNativeConstants.DigcfPresent;

            IntPtr newDevInfoSet = UsbNativeUtilities.SetupDiGetClassDevs(ref usbInterfaceGuid, IntPtr.Zero, securityAttr, dwFlags);
              
            int index = 0;

            UsbNativeStructures.SP_DEVINFO_DATA mDevinfoData = new UsbNativeStructures.SP_DEVINFO_DATA();
            mDevinfoData.cbSize = (uint)Marshal.SizeOf(mDevinfoData);

            while (true)
            {
                // A failed index is skipped rather than ending the scan. ErrorNoMoreFiles stops the
                // loop, and so does a set that could not be created, as it fails at every index.
                if (UsbNativeUtilities.SetupDiEnumDeviceInfo(newDevInfoSet, index, ref mDevinfoData) == 0)
                {
                    if (UsbNativeUtilities.GetLastError() == UsbNativeConstants.ErrorNoMoreFiles
                        || newDevInfoSet == UsbNativeStructures.InvalidHandleValue)
                        break;

                    ++index;
                    continue;
                }

                // Enumerates the same index a second time to fetch the device data again, then
                // reads the instance ID from it.
                string mID = GetReceiverIdByGuid(newDevInfoSet, index);

                // The stored value is the path from GetDevicePath, which is empty when it cannot
                // be read.
                string mFriendltName = GetDevicePath(newDevInfoSet, usbInterfaceGuid, (uint)index);

                // A repeated ID keeps its first path. Without this check, Add would throw on the
                // duplicate key.
                if (!devicesList.ContainsKey(mID))
                    devicesList.Add(mID, mFriendltName);

                ++index;
                AddToCorrespondDriverList(usbInterfaceGuid, mID);
            }

            if (newDevInfoSet != IntPtr.Zero)
                UsbNativeUtilities.SetupDiDestroyDeviceInfoList(newDevInfoSet);
        }

        /// <summary>
        /// Creates the list on first use and adds the ID only for the second GUID scanned by
        /// GetAvailableDravirixOrSelvatroUsbReceivers. IDs are appended on every scan, so the list
        /// can hold duplicates; Contains is unaffected by them.
        /// </summary>
        private static void AddToCorrespondDriverList(Guid guid, string id)
        {
            if (_usbIoDevices == null)
                _usbIoDevices = new List<string>();

            if (guid == new Guid("{36FC9E60-C465-11CF-8056-444553540000}"))
                _usbIoDevices.Add(id);
        }

        /// <summary>
        /// An index past the end gives an empty string; in every other case the result comes from
        /// GetDeviceInstanceId.
        /// </summary>
        public static string GetReceiverIdByGuid(IntPtr newDevInfoSet, int index)
        {
            UsbNativeStructures.SP_DEVINFO_DATA mDevinfoData = new UsbNativeStructures.SP_DEVINFO_DATA();
            mDevinfoData.cbSize = (uint)Marshal.SizeOf(mDevinfoData);

            if (UsbNativeUtilities.SetupDiEnumDeviceInfo(newDevInfoSet, index, ref mDevinfoData) == 0)
            {
                if (UsbNativeUtilities.GetLastError() == UsbNativeConstants.ErrorNoMoreFiles)
                {
                    return string.Empty;
                }
            }

            return GetDeviceInstanceId(newDevInfoSet, mDevinfoData);
        }

        /// <summary>
        /// Scans both interface GUIDs and keeps devices whose instance ID contains either vendor
        /// prefix. The prefixes are written in lower case, but CheckReceiverVendor also tries their
        /// upper-case forms, so an ID containing "VID_1A46&amp;" still matches.
        /// </summary>
        public static IEnumerable<string> GetAvailableDravirixOrSelvatroUsbReceivers()
        {
            var usbInterfces = new[] { new Guid("{02CCFB30-C8A5-4C7A-9B8F-5ACCA02DF64D}"), 
                                       new Guid("{36FC9E60-C465-11CF-8056-444553540000}")};

            var vendors = new[] { "VID_1a46&", "VID_0c96&" };

            return GetAvailableUsbReceiversByGuid(usbInterfces, vendors);
        }

        /// <summary>
        /// Matches the vendor text as given, in all upper case or in all lower case, but not in
        /// other mixed cases. For vid "VID_1a46&amp;", an ID containing "Vid_1a46&amp;" matches
        /// none of the three forms. Null or empty arguments throw ArgumentNullException.
        /// </summary>
        public static bool CheckReceiverVendor(string deviceFullId, string vid)
        {
            if (string.IsNullOrEmpty(deviceFullId))
                throw new ArgumentNullException("deviceFullId");

            if (string.IsNullOrEmpty(vid))
                throw new ArgumentNullException("vid");

            return deviceFullId.Contains(vid) ||
                   deviceFullId.Contains(vid.ToUpper()) ||
                   deviceFullId.Contains(vid.ToLower());
        }

        /// <summary>
        /// Uses a two-call pattern: the first call, with a zero-capacity builder, only sets
        /// nRequiredSize, and the second fills a builder of that capacity. A return of 1 gives the
        /// ID; any other value gives an empty string.
        /// </summary>
        public static string GetDeviceInstanceId(IntPtr DeviceInfoSet, UsbNativeStructures.SP_DEVINFO_DATA DeviceInfoData)
        {

            System.Text.StringBuilder DeviceInstanceId = new System.Text.StringBuilder(0);
            int nRequiredSize = 0;
            int nBytes = 0;

            UsbNativeUtilities.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DeviceInfoData, DeviceInstanceId, nBytes, ref nRequiredSize);

            DeviceInstanceId = new System.Text.StringBuilder(nRequiredSize);
            nBytes = nRequiredSize;

            if(UsbNativeUtilities.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DeviceInfoData, DeviceInstanceId, nBytes, ref nRequiredSize) == 1)
            {
                return DeviceInstanceId.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the keys of a separate dictionary that holds only the IDs matching a vendor. A
        /// null vendors array throws before scanning starts, and a null guids array throws when the
        /// first loop begins.
        /// </summary>
        public static ICollection<string> GetAvailableUsbReceiversByGuid(Guid[] guids, string[] vendors)
        {
            if(vendors == null)
                throw new ArgumentNullException("vendors");

            var usbDravirixDevices = new Dictionary<string, string>();
            // Replacing the shared dictionary, rather than clearing it, means a reference taken
            // before this call keeps the old contents.
            PresentDevicesList = new Dictionary<string, string>();

            foreach (Guid guid in guids)
                GetAvailableUsbReceivers(PresentDevicesList, guid);

            foreach (string deviceFullId in PresentDevicesList.Keys)
            {
                // The copy gives the filter lambda a variable of its own for this iteration.
                string deviceIdCopy = deviceFullId;

                // The break after the first matching vendor keeps Add from throwing when an ID
                // matches more than one vendor string.
                foreach (var vendor in vendors.Where(vendor => CheckReceiverVendor(deviceIdCopy, vendor)))
                {
                    string devicePath;
                    // This lookup always succeeds, because the key comes from the same dictionary
                    // being iterated.
                    if(PresentDevicesList.TryGetValue(deviceFullId, out devicePath))
                    {
                        usbDravirixDevices.Add(deviceFullId, devicePath);
                        break;
                    }
                }
            }

            // The key view belongs to a local dictionary that nothing else references, so its
            // contents stay fixed after return.
            return usbDravirixDevices.Keys;
        }

    }
}
