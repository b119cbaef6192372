/*
 * Transport that talks to a USB receiver through a device driver, using one handle for writing and
 * a separate overlapped handle for reading. Opening looks up the receiver id in
 * UsbUtilities.PresentDevicesList, opens both handles, then configures the device and binds one
 * bulk pipe to each handle. AsyncRead starts a chain of BeginRead callbacks that passes each
 * received chunk to ProduceAsync and re-arms itself until the transport is closed or disposed, and
 * a TaskCompletionSource reports the end of that chain back to AsyncRead. Writes are split into
 * chunks of at most 4096 bytes and written synchronously under a lock. A device error during
 * opening disposes the instance, and after that it refuses to open again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using LocalResources.Properties;
using Microsoft.Win32.SafeHandles;
using Utilities;

namespace Communication.Transport
{
    public class UsbTransport : TransportBase
    {
        /// <summary>
        /// Receiver id: it is the lookup key into UsbUtilities.PresentDevicesList and the source of
        /// the text returned by ChannelInfo.
        /// </summary>
        private readonly string _id;
        /// <summary>
        /// Serialises the WriteFile calls in SendBulk. The lock covers one chunk at a time, so
        /// chunks from two concurrent large sends may interleave.
        /// </summary>
        private readonly object _lastErrorLocker = new object();
        private readonly byte[] _buffer = new byte[4096];

        /// <summary>
        /// The read handle is opened with the overlapped flag so it can back the asynchronous
        /// FileStream; the write handle is opened without it.
        /// </summary>
        private SafeFileHandle _usbIoFileRead;
        private SafeFileHandle _usbIoFileWrite;

        /// <summary>
        /// Non-null while a read loop is running. AsyncRead refuses to start a second loop while it
        /// is set, and Close clears it, which stops ReadCompleted from issuing the next read.
        /// </summary>
        private FileStream _fsDeviceRead;

        /// <summary>
        /// Awaited by AsyncRead; ReadCompleted cancels it or sets an exception on it when the read
        /// loop stops.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletion;
        /// <summary>
        /// Set once by Dispose; after that Initialize returns false, AsyncRead returns at once and
        /// ReadCompleted cancels instead of reading.
        /// </summary>
        private bool _disposed;

        public UsbTransport(string id)
        {
            _id = id;
        }

        /// <summary>
        /// A null properties object throws NullReferenceException here because of properties.Id.
        /// </summary>
        public UsbTransport(UsbProperties properties) : this(properties.Id)
        { }

        /// <summary>
        /// Initialize sets IsOpen itself, so this returns the same state Open would. Exceptions are
        /// not caught here, but InitializeUsbReceiverHandleById already turns them into false.
        /// </summary>
        public override Task<bool> OpenAsync()
        {
            var result = IsOpen;
            if (!IsOpen)
            {
                result = Initialize();
            }
            return Task.FromResult(result);
        }

        public override bool Open()
        {
            try
            {
                if (!IsOpen)
                {
                    IsOpen = Initialize();
                }
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc);
            }
            return IsOpen;
        }

        public bool Initialize()
        {
            if (_disposed)
            {
                return false;
            }
            // A failed device setup inside this call disposes the instance, so every later call
            // returns false at the check above.
            IsOpen = InitializeUsbReceiverHandleById(_id);
            return IsOpen;
        }

        public override void SendBytes(byte[] bytes)
        {
            SendSync(bytes);
        }

        /// <summary>
        /// Completes only when the read loop ends. A cancelled completion surfaces here as
        /// TaskCanceledException and a failed one rethrows its exception; both are logged and then
        /// close the transport.
        /// </summary>
        public override async Task AsyncRead()
        {
            if (_disposed)
            {
                return;
            }
            // Only one read loop may run at a time; a second call returns immediately while the
            // stream exists.
            if (_fsDeviceRead != null)
            {
                return;
            }
            // The stream is created in asynchronous mode to match the overlapped read handle, with
            // the same 4096-byte size used for reads and write chunks.
            _fsDeviceRead = new FileStream(_usbIoFileRead, FileAccess.Read, 4096, true);
            _taskCompletion = new TaskCompletionSource<bool>();
            // Arms the first read; each later read is armed by ReadCompleted after the previous
            // chunk has been delivered.
            BeginAsyncRead(ref _fsDeviceRead, 4096);
            try
            {
                using (
                    new CancellationTokenSource().Token.Register(() =>
                    {
                        _taskCompletion.TrySetCanceled();
                    }))
                {
                    await _taskCompletion.Task;
                    Target.Complete();
                }
            }
            catch (TaskCanceledException exception)
            {
                // Reached when ReadCompleted cancels the task because the transport was disposed
                // or closed, or because of an IOException such as a removed device.
                Logger.TraceError(exception);
                Close();
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception);
                Close();
            }
        }

        /// <summary>
        /// Closing the read stream and clearing the field stops the read loop, but the handles stay
        /// allocated until Dispose.
        /// </summary>
        public override void Close()
        {
            if (_fsDeviceRead != null)
            {
                _fsDeviceRead.Close();
                _fsDeviceRead = null;
            }
            IsOpen = false;
            base.Close();
        }

        /// <summary>
        /// Each read gets a fresh buffer, and the state object carries the stream and that buffer
        /// to ReadCompleted.
        /// </summary>
        public IAsyncResult BeginAsyncRead(ref FileStream fs, int iBufLen)
        {
            var obj = new SyncObjT
            {
                Fs = fs,
                Buf = new byte[iBufLen]
            };
            return fs.BeginRead(obj.Buf, 0, iBufLen, ReadCompleted, obj);
        }

        /// <summary>
        /// Callback for BeginRead, running as async void, so its own exceptions are reported only
        /// through _taskCompletion.
        /// </summary>
        protected async void ReadCompleted(IAsyncResult iResult)
        {
            if (_disposed)
            {
                _taskCompletion.TrySetCanceled();
                return;
            }
            var syncObj = (SyncObjT)iResult.AsyncState;
            try
            {
                // EndRead returns the number of bytes actually received, which can be less than
                // the buffer length.
                var readBytes = syncObj.Fs.EndRead(iResult);
                // Only the filled part of the buffer is passed on; for example, 64 bytes read into
                // a 4096-byte buffer yield a 64-byte array.
                var bytes = syncObj.Buf.Take(readBytes).ToArray();
                // The next read is armed only after ProduceAsync finishes, so chunks reach the
                // consumer one at a time and in arrival order.
                await ProduceAsync(bytes);
                // Close clears _fsDeviceRead and Dispose sets _disposed; either one ends the loop
                // here and cancels the awaited task.
                if (!_disposed && (_fsDeviceRead != null))
                {
                    BeginAsyncRead(ref syncObj.Fs, syncObj.Buf.Length);
                }
                else
                {
                    _taskCompletion.SetCanceled();
                }
            }
            catch (IOException exception)
            {
                // An IOException, for example from a removed device, ends the loop as a
                // cancellation rather than as a failure.
                Logger.TraceError(exception);
                _taskCompletion.SetCanceled();
            }
            catch (Exception exception)
            {
                // Any other exception is handed to AsyncRead through the task, where it is logged
                // and the transport is closed.
                Logger.TraceError(exception);
                _taskCompletion.SetException(exception);
            }
        }

        /// <summary>
        /// Returns true only when the id is known and every device setup step succeeds. A missing
        /// id or any exception returns false without setting Error, an unknown id sets Error to the
        /// not-connected text, and a device failure sets Error to the connection or port-busy text.
        /// </summary>
        public bool InitializeUsbReceiverHandleById(string receverId)
        {
            try
            {
                // The thrown exception is caught by the catch below, so a null or empty id simply
                // yields false.
                if (string.IsNullOrEmpty(receverId))
                {
                    throw new ArgumentNullException();
                }

                // Its return value is discarded; the lookup below reads
                // UsbUtilities.PresentDevicesList.
                UsbUtilities.GetAvailableDravirixOrSelvatroUsbReceivers();

                string receiverHandle;

                if (!UsbUtilities.PresentDevicesList.TryGetValue(receverId, out receiverHandle))
                {
                    Error = Resources.UsbNotConnectedString;
                    return false;
                }

                // The write handle is opened first, and both handles use the device path found in
                // the list.
                _usbIoFileWrite = GetWriteDeviceHandle(receiverHandle);
                _usbIoFileRead = GetReadDeviceHandle(receiverHandle);

                var result = InitializeDevice();

                if (result == UsbNativeConstants.UsbioErrSuccess)
                {
                    return true;
                }
                
                var error = string.Format(Resources.UsbConnectionError, _id);

                // An already bound device is reported as a busy port instead of the generic
                // connection error.
                if ((ulong)result == UsbNativeConstants.UsbioErrAlreadyBound)
                {
                    error = Resources.PortBusyString;
                }

                // Dispose runs before Error is set; it releases both handles and marks the
                // instance disposed, so this transport cannot be reopened.
                Dispose();
                Error = error;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the device setup in a fixed order: set the configuration, read the configuration
        /// descriptor, locate the interface and endpoint descriptors, pick the bulk endpoint
        /// addresses, then bind them. It returns the first non-success code; exceptions are written
        /// to the console and rethrown to the caller.
        /// </summary>
        private long InitializeDevice()
        {
            try
            {                
                var result = SetConfiguration();

                if (result != UsbNativeConstants.UsbioErrSuccess)
                {
                    return result;
                }
                var requestDescriptor = new UsbNativeStructures.USBIO_DESCRIPTOR_REQUEST
                {
                    Recipient = UsbNativeConstants.UsbioRequestRecipient.RecipientDevice,
                    DescriptorType = (char)UsbNativeConstants.UsbConfigurationDescriptorType
                };

                var configurationDescriptor = new UsbNativeStructures.USB_CONFIGURATION_DESCRIPTOR();
                var buf = new UsbNativeStructures.InConfBuffer
                {
                    InBuffer1 = new byte[32],
                };

                result = GetConfigurationDescriptor(ref requestDescriptor, ref configurationDescriptor, ref buf);
                if (result != UsbNativeConstants.UsbioErrSuccess)
                {
                    return result;
                }

                var interfaceDescriptor = GetInterfaceDescriptor(buf, configurationDescriptor);

                if (result != UsbNativeConstants.UsbioErrSuccess)
                {
                    return result;
                }

                UsbNativeStructures.UsbEndpointDescriptorArray oArray;
                result = GetEndPointsArray(configurationDescriptor, interfaceDescriptor, buf, out oArray);

                if (result != UsbNativeConstants.UsbioErrSuccess)
                {
                    return result;
                }

                byte addressWrite, addressRead;
                result = GetEndPoints(interfaceDescriptor.bNumEndpoints, oArray, out addressWrite, out addressRead);

                if (result != UsbNativeConstants.UsbioErrSuccess)
                {
                    return result;
                }

                result = BindPipes(addressRead, addressWrite);

                return result;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
        }

        /// <summary>
        /// Opens the device exclusively and without the overlapped flag, so WriteFile on this
        /// handle completes before returning.
        /// </summary>
        internal static SafeFileHandle GetWriteDeviceHandle(String devicePathName)
        {
            var securityAttributes = new UsbNativeStructures.SECURITY_ATTRIBUTES();
            var result = UsbNativeUtilities.CreateFile(devicePathName, UsbNativeConstants.GenericWrite,
                UsbNativeConstants.FileShareNone, ref securityAttributes, UsbNativeConstants.OpenExisting, 0,
                IntPtr.Zero);
            return result;
        }

        internal static SafeFileHandle GetReadDeviceHandle(String devicePathName)
        {
            var securityAttributes = new UsbNativeStructures.SECURITY_ATTRIBUTES();
            // nLength is set to the structure's marshalled size, here for the read handle only.
            securityAttributes.nLength = Marshal.SizeOf(securityAttributes);

            var result = UsbNativeUtilities.CreateFile(devicePathName, UsbNativeConstants.GenericRead,
                UsbNativeConstants.FileShareNone, ref securityAttributes, UsbNativeConstants.OpenExisting,
                UsbNativeConstants.FileFlagOverlapped, IntPtr.Zero);

            return result;
        }

        /// <summary>
        /// Sends the same set-configuration request to both handles. A later failure code replaces
        /// an earlier one, and an already-configured result counts as success, so reopening a
        /// device that is already configured still works.
        /// </summary>
        private long SetConfiguration()
        {
            long result = UsbNativeConstants.UsbioErrSuccess;

            // Selects configuration index 0 with a single interface; the list has 32 entries, but
            // only the first is filled because NbOfInterfaces is 1.
            var configuration = new UsbNativeStructures.USBIO_SET_CONFIGURATION
            {
                ConfigurationIndex = 0,
                NbOfInterfaces = 1,
                InterfaceList = new UsbNativeStructures.USBIO_INTERFACE_SETTING[32]
            };

            configuration.InterfaceList[0].InterfaceIndex = 0;
            configuration.InterfaceList[0].AlternateSettingIndex = 0;
            // The maximum transfer size matches the 4096-byte read buffer and write chunk size.
            configuration.InterfaceList[0].MaximumTransferSize = 4096;

            var sizeOfConfigurationStructure = Marshal.SizeOf(configuration);

            var pParam = Marshal.AllocHGlobal(sizeOfConfigurationStructure);
            Marshal.StructureToPtr(configuration, pParam, false);

            UInt32 bytesReturned = 0;
            if (!UsbNativeUtilities.DeviceIoControl(_usbIoFileWrite.DangerousGetHandle(), UsbNativeConstants.IoctlUsbioSetConfiguration, pParam,
                (UInt32)sizeOfConfigurationStructure, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
            {
                result = Marshal.GetLastWin32Error();
            }

            if (!UsbNativeUtilities.DeviceIoControl(_usbIoFileRead.DangerousGetHandle(), UsbNativeConstants.IoctlUsbioSetConfiguration, pParam,
                (UInt32)sizeOfConfigurationStructure, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
            {
                result = Marshal.GetLastWin32Error();
            }

            if ((UInt32)result == UsbNativeConstants.ErrAlreadyConfigured)
            {
                result = UsbNativeConstants.UsbioErrSuccess;
            }

            Marshal.FreeHGlobal(pParam);
            return result;
        }

        /// <summary>
        /// Reads in two passes. The first request fetches only the fixed-size configuration
        /// descriptor to learn wTotalLength, and fails with an invalid-descriptor code if the call
        /// fails or returns a different size. The second request reads up to the smaller of the
        /// buffer size and wTotalLength into buf, and a failure there overwrites the result with
        /// the last Win32 error.
        /// </summary>
        private long GetConfigurationDescriptor(ref UsbNativeStructures.USBIO_DESCRIPTOR_REQUEST requestDescriptor,
            ref UsbNativeStructures.USB_CONFIGURATION_DESCRIPTOR configDescriptor,
            ref UsbNativeStructures.InConfBuffer buf)
        {
            long result = UsbNativeConstants.UsbioErrSuccess;

            UInt32 bytesReturned = 0;

            var sizeOfDescriptorRequestStructure = Marshal.SizeOf(requestDescriptor);
            var pParamRequestDescriptor = Marshal.AllocHGlobal(sizeOfDescriptorRequestStructure);
            Marshal.StructureToPtr(requestDescriptor, pParamRequestDescriptor, false);

            var sizeOfConfigDescriptorStructure = Marshal.SizeOf(configDescriptor);

            var pParamDescriptor = Marshal.AllocHGlobal(sizeOfConfigDescriptorStructure);
            Marshal.StructureToPtr(configDescriptor, pParamDescriptor, false);

            var iocontrolCode = UsbNativeConstants.IoctlUsbioGetDescriptor;

            if (!UsbNativeUtilities.DeviceIoControl(_usbIoFileWrite.DangerousGetHandle(), iocontrolCode,
                pParamRequestDescriptor,
                (UInt32)sizeOfDescriptorRequestStructure,
                pParamDescriptor,
                (UInt32)sizeOfConfigDescriptorStructure,
                ref bytesReturned,
                IntPtr.Zero) || (long)bytesReturned != sizeOfConfigDescriptorStructure)
            {
                result = UsbNativeConstants.UsbioErrInvalidDescriptor;
            }

            configDescriptor =
                (UsbNativeStructures.USB_CONFIGURATION_DESCRIPTOR)
                    Marshal.PtrToStructure(pParamDescriptor, typeof(UsbNativeStructures.USB_CONFIGURATION_DESCRIPTOR));

            int descriptorLen = configDescriptor.wTotalLength;
            var bufferSize = Marshal.SizeOf(buf);
            // For example, if buf marshals to 32 bytes and wTotalLength is 39, only 32 bytes are
            // requested.
            var bufferLen = Math.Min(bufferSize, descriptorLen);

            var pParamBuffer = Marshal.AllocHGlobal(bufferSize);
            Marshal.StructureToPtr(buf, pParamBuffer, false);

            if (!UsbNativeUtilities.DeviceIoControl(_usbIoFileWrite.DangerousGetHandle(), iocontrolCode,
                pParamRequestDescriptor,
                (UInt32)sizeOfDescriptorRequestStructure,
                pParamBuffer,
                (UInt32)bufferLen,
                ref bytesReturned,
                IntPtr.Zero))
            {
                result = Marshal.GetLastWin32Error();
            }

            buf = (UsbNativeStructures.InConfBuffer)Marshal.PtrToStructure(pParamBuffer, typeof(UsbNativeStructures.InConfBuffer));
            Marshal.FreeHGlobal(pParamDescriptor);
            Marshal.FreeHGlobal(pParamBuffer);
            Marshal.FreeHGlobal(pParamRequestDescriptor);
            return result;
        }

        /// <summary>
        /// The interface descriptor starts right after the configuration descriptor, at offset
        /// confD.bLength in the raw buffer; with the standard 9-byte configuration descriptor the
        /// copy starts at byte 9.
        /// </summary>
        private static UsbNativeStructures.USB_INTERFACE_DESCRIPTOR GetInterfaceDescriptor(
            UsbNativeStructures.InConfBuffer buf,
            UsbNativeStructures.USB_CONFIGURATION_DESCRIPTOR confD)
        {
            var interfaceDescriptor = new UsbNativeStructures.USB_INTERFACE_DESCRIPTOR();

            var bufDescr = new UsbNativeStructures.DescrBuffer
            {
                InBuffer1 = new byte[10]
            };

            // Ten bytes are copied into DescrBuffer and then reinterpreted as the interface
            // descriptor structure.
            Buffer.BlockCopy(buf.InBuffer1, confD.bLength, bufDescr.InBuffer1, 0, bufDescr.InBuffer1.Length);
            var pInterfaceDescr = Marshal.AllocHGlobal(Marshal.SizeOf(interfaceDescriptor));

            Marshal.StructureToPtr(bufDescr, pInterfaceDescr, false);
            var result =
                (UsbNativeStructures.USB_INTERFACE_DESCRIPTOR)
                    Marshal.PtrToStructure(pInterfaceDescr, typeof(UsbNativeStructures.USB_INTERFACE_DESCRIPTOR));
            Marshal.FreeHGlobal(pInterfaceDescr);
            return result;
        }

        /// <summary>
        /// Endpoint descriptors are expected right after the interface descriptor. The layout check
        /// requires at least two endpoints and requires that the rest of wTotalLength holds exactly
        /// numberEndpoints descriptors; when it fails the halted code is returned, but the array is
        /// still filled.
        /// </summary>
        private static long GetEndPointsArray(UsbNativeStructures.USB_CONFIGURATION_DESCRIPTOR confD,
            UsbNativeStructures.USB_INTERFACE_DESCRIPTOR interD,
            UsbNativeStructures.InConfBuffer buf,
            out UsbNativeStructures.UsbEndpointDescriptorArray endPointsArray)
        {
            long result = UsbNativeConstants.UsbioErrSuccess;

            int totalLength = confD.wTotalLength;
            int numberEndpoints = interD.bNumEndpoints;

            // With 9-byte configuration and interface descriptors the offset is 18; with two
            // 7-byte endpoint descriptors the check then needs wTotalLength to be 18 + 14 = 32.
            var offset = confD.bLength + interD.bLength;

            var descriptor = new UsbNativeStructures.UsbEndpointDescriptor();

            var descriptorSize = Marshal.SizeOf(descriptor);

            if (numberEndpoints < 2 || totalLength - offset != numberEndpoints * descriptorSize)
            {
                result = UsbNativeConstants.UsbioErrEndpointHalted;
            }

            endPointsArray = new UsbNativeStructures.UsbEndpointDescriptorArray();

            var bufEndpoint = new UsbNativeStructures.EndPointBuffer
            {
                InBuffer1 = new byte[14]
            };
            // Fourteen bytes are copied, which is room for two 7-byte endpoint descriptors, and
            // they are reinterpreted as the endpoint array.
            Buffer.BlockCopy(buf.InBuffer1, offset, bufEndpoint.InBuffer1, 0, bufEndpoint.InBuffer1.Length);
            var pEndpoints = Marshal.AllocHGlobal(Marshal.SizeOf(endPointsArray));
            Marshal.StructureToPtr(bufEndpoint, pEndpoints, false);

            endPointsArray = (UsbNativeStructures.UsbEndpointDescriptorArray)
                Marshal.PtrToStructure(pEndpoints, typeof(UsbNativeStructures.UsbEndpointDescriptorArray));
            Marshal.FreeHGlobal(pEndpoints);

            return result;
        }

        /// <summary>
        /// Both addresses start at 0 and stay 0 if no bulk endpoint of that direction is found.
        /// </summary>
        private static long GetEndPoints(int cEndpoints, UsbNativeStructures.UsbEndpointDescriptorArray endPointsDArray, out byte endpointAddressWrite, out byte endpointAddressRead)
        {
            long result = UsbNativeConstants.UsbioErrSuccess;

            endpointAddressWrite = 0;
            endpointAddressRead = 0;

            var descriptor = new UsbNativeStructures.UsbEndpointDescriptor();
            var descriptorSize = Marshal.SizeOf(descriptor);

            for (var i = 0; i < cEndpoints; i++)
            {
                // A descriptor with an unexpected length sets the halted code, but the scan
                // continues and may still take its address.
                if (endPointsDArray.EndPoints[i].bLength != descriptorSize)
                {
                    result = UsbNativeConstants.UsbioErrEndpointHalted;
                }
                // Only bulk endpoints are considered; a set direction bit marks the endpoint used
                // for reading, and a clear one marks the endpoint used for writing.
                if ((endPointsDArray.EndPoints[i].bmAttributes & UsbNativeConstants.UsbioEndpointTypeMask) ==
                    UsbNativeConstants.UsbioEndpointTypeBulk)
                {
                    if ((endPointsDArray.EndPoints[i].bEndpointAddress & UsbNativeConstants.UsbioEndpointDirectionMask) >
                        0)
                    {
                        endpointAddressRead = endPointsDArray.EndPoints[i].bEndpointAddress;
                    }
                    else
                    {
                        endpointAddressWrite = endPointsDArray.EndPoints[i].bEndpointAddress;
                    }
                }

                if ((endpointAddressRead + endpointAddressWrite) == 2)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Binds the read endpoint on the read handle and the write endpoint on the write handle.
        /// Both requests are always sent, a later failure code replaces an earlier one, and both
        /// native buffers are freed afterwards.
        /// </summary>
        private long BindPipes(byte endpointAddressRead, byte endpointAddressWrite)
        {
            long result = UsbNativeConstants.UsbioErrSuccess;
            UInt32 bytesReturned = 0;
            var bindPipe = new UsbNativeStructures.UsbioBindPipe()
            {
                EndpointAddress = endpointAddressRead
            };
            var bindPipeSize = Marshal.SizeOf(bindPipe);
            var pBind = Marshal.AllocHGlobal(bindPipeSize);
            Marshal.StructureToPtr(bindPipe, pBind, false);

            if (!UsbNativeUtilities.DeviceIoControl(_usbIoFileRead.DangerousGetHandle(), UsbNativeConstants.IoctlUsbioBindPipe, pBind,
                (UInt32)bindPipeSize, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
            {
                result = Marshal.GetLastWin32Error();
            }

            var bindPipeW = new UsbNativeStructures.UsbioBindPipe()
            {
                EndpointAddress = endpointAddressWrite
            };

            var pBindW = Marshal.AllocHGlobal(bindPipeSize);
            Marshal.StructureToPtr(bindPipeW, pBindW, false);

            if (!UsbNativeUtilities.DeviceIoControl(_usbIoFileWrite.DangerousGetHandle(), UsbNativeConstants.IoctlUsbioBindPipe, pBindW,
                (UInt32)bindPipeSize, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
            {
                result = Marshal.GetLastWin32Error();
            }

            Marshal.FreeHGlobal(pBind);
            Marshal.FreeHGlobal(pBindW);

            return result;
        }

        /// <summary>
        /// Shows the third backslash-separated segment of the id when the id has more than two
        /// segments, and the whole id otherwise; for example, "A\B\C\D" gives "USB:C".
        /// </summary>
        public override string ChannelInfo
        {
            get
            {
                var id = _id;
                var parts = _id.Split('\\');
                if (parts.Length > 2)
                {
                    id = parts[2];
                }
                return string.Format(CultureInfo.InstalledUICulture, "USB:{0}", id);
            }
        }

        private void SendSync(byte[] bytes)
        {
            // For example, 10000 bytes are sent as chunks of 4096, 4096 and 1808 bytes; an empty
            // array still leads to one zero-length SendBulk call.
            while (bytes.Length > 4096)
            {
                SendBulk(bytes.Take(4096).ToArray());
                bytes = bytes.Skip(4096).ToArray();  
            }
            SendBulk(bytes);
        }

        private void SendBulk(byte[] bytes)
        {
            lock (_lastErrorLocker)
            {
                try
                {
                    var overlapped = new NativeOverlapped();
                    UInt32 bytesWritten;
                    // A failed or short write (an unplugged device) reaches the caller as an
                    // IOException, as a TCP write error does. Other exceptions only get logged.
                    if (!UsbNativeUtilities.WriteFile(_usbIoFileWrite.DangerousGetHandle(), bytes, (UInt32)bytes.Length, out bytesWritten,
                        ref overlapped) || bytesWritten != bytes.Length)
                        throw new IOException(string.Format(CultureInfo.InvariantCulture, "USB write failed: {0} of {1} bytes sent", bytesWritten, bytes.Length));
                }
                catch (Exception exception) when (!(exception is IOException))
                {
                    Logger.TraceError(exception);
                }
            }
        }

        /// <summary>
        /// Handles are released only on the first call and only when disposing; _disposed is set in
        /// both cases, and the base class is always called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_usbIoFileRead != null)
                    {
                        _usbIoFileRead.Dispose();
                    }
                    if (_usbIoFileWrite != null)
                    {
                        _usbIoFileWrite.Dispose();
                    }
                }                
                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
