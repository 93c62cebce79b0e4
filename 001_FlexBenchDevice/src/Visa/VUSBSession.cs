using FlexBench.Primitives;
using System;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// USB connection based VISA device IO session that mainly handles binary IO data
    /// with built-in interface that uses native IVI.NET driver.
    /// </summary>
    public class VUSBSession : MessageDeviceSession
    {
        #region Methods.API.Versions
        /// <summary>
        /// Gets device resource string by index with VISA syntax of:
        /// USB[board]::manufacturer ID (MID)[::product ID (PID)[::serial number (SN)]]::[interface number (INTFC)]::RAW
        /// </summary>
        public override Object GetParameter(string name)
        {
            try
            {
                switch(name)
                {
                    // Device.
                    case "Device.ResourceString": return (Resource.Device != null) ? Resource.Device.ResourceString : null;
                    // Each device lookup returns null rather than throwing while no device is
                    // bound.
                    case "Device.ManufacturerName": return (Resource.Device != null) ? Resource.Device.ManufacturerName : null;
                    case "Device.ModelCode": return (Resource.Device != null) ? Resource.Device.ModelCode : null;
                    case "Device.SerialNumber": return (Resource.Device != null) ? Resource.Device.SerialNumber : null;
                    // Interface.
                    case "USB.InterfaceNumber":
                    case "INTFC":
                        // Both names map to the same value, and 0 is returned when no device is
                        // bound.
                        return (Resource.Device != null) ? Resource.Device.InterfaceNumber : 0;
                    case "USB.Protocol":
                        return (Resource.Device != null) ? Resource.Device.Protocol : null;
                    case "USB.ControlTransfer.BufferSize":
                        // Unlike the other cases this one reads Resource.Device with no null check, so
                        // a missing device throws and falls through to the base lookup; the critical
                        // section is released either way.
                        setCriticalSection();
                        try
                        {
                            return Resource.Device.ControlTransfer.BufferSize;
                        }
                        finally
                        {
                            unsetCriticalSection();
                        }
                    // USB Resource.
                    case "USB.BoardNumber":
                        return (Resource.Device != null) ? Resource.Device.BoardNumber : null;
                    case "USB.HardwareInterface":
                        return (Resource.Device != null) ? Resource.Device.HardwareInterface : null;
                    case "USB.ResourceClass":
                        return (Resource.Device != null) ? Resource.Device.ResourceClass : null;
                    case "USB.ResourceManager":
                        return (Resource.Device != null) ? Resource.Device.ResourceManager : null;
                    case "USB.ResourceName":
                        return (Resource.Device != null) ? Resource.Device.ResourceName : null;
                    case "USB.ResourceType":
                        return (Resource.Device != null) ? Resource.Device.ResourceType : null;
                    case "USB.ResourceVersion":
                        return (Resource.Device != null) ? Resource.Device.ResourceVersion : null;
                }
            }
            catch(Exception ex)
            {
                // An exception is kept in _lastException and not rethrown, so the base class
                // lookup still runs.
                _lastException = ex;
            }
            // Names not matched above, and names whose lookup threw, are answered by the base
            // class.
            return base.GetParameter(name);
        }
        #endregion

        #region Methods.API.Sessions
        /// <summary>
        /// Connects to the device.
        /// </summary>
        public override Boolean Open()
        {
            try
            {
                // Super class for read/write buffers and queues.
                if(!base.Open())
                {
                    // Thrown so the catch records it and Open returns false; the base class sets
                    // up the buffers and queues that are needed below.
                    throw new InvalidOperationException("Failed to do common open procedure.");
                }
                // Native driver device IO session.
                MessageBasedSession ses = Resource.Device.ToMessageBasedSession();
                // The request timeout setting is a TimeSpan; for example 2.5 s becomes 2500 ms.
                ses.TimeoutMilliseconds = (Int32)((TimeSpan)SettingsSession[EDeviceSetting.RequestTimeout]).TotalMilliseconds;
                // InterfaceNumber -1 takes only the exclusive lock; the Device protocol value only
                // loads the configuration; any other value does both.
                switch(Resource.InterfaceNumber)
                {
                    case -1: ses.AccessMode = AccessModes.ExclusiveLock; break;
                    case (Int32)EInterfaceProtocol.Device: ses.AccessMode = AccessModes.LoadConfig; break;
                    default: ses.AccessMode = AccessModes.ExclusiveLock | AccessModes.LoadConfig; break;
                }
                // Assigned only after the access mode is set, so VisaMessageDevice is never used on
                // a session whose access mode is unset.
                _visaMessageDevice = ses;
                // Buffer sizes.
                setCriticalSection();
                try
                {
                    // The control transfer buffer and the receive buffer both use ReadBufferSize,
                    // so both hold the same number of bytes.
                    Resource.Device.ControlTransfer.BufferSize = ReadBufferSize;
                    ses.ReceiveBufferSize = ReadBufferSize;
                    ses.SendBufferSize = WriteBufferSize;
                }
                finally
                {
                    unsetCriticalSection();
                }
                // Clear everything.
                ses.Clear();
                // Read notification.
                setCriticalSection();
                // One below the buffer size, for example 1023 for a 1024-byte read buffer.
                PeekCounter = ReadBufferSize - 1;
                unsetCriticalSection();
                // Device state,
                _isNew =
                _isDisposed =
                    false;
                // Set only after every step above has succeeded; any earlier exception leaves
                // _isOpen unchanged and the method returns false.
                _isOpen =
                    true;
                // Ready.
                setReady();
                return true;
            }
            catch(Exception ex)
            {
                _lastException = ex;
            }
            return false;
        }
        /// <summary>
        /// Disconnects from the device and closes connection.
        /// </summary>
        public override void Close()
        {
            try
            {
                // DeInit.
                if(Resource.Device != null)
                {
                    // The critical section is held while the queue drains, the pending request
                    // finishes and the hardware buffers are cleared.
                    setCriticalSection();
                    try
                    {
                        // Send all bytes pending in the queue.
                        VisaMessageDevice.SetAttribute(NationalInstruments.Visa.ResourceAttribute.SuppressEndEnabled, true);
                        // Remaining queued bytes are requested and the method blocks until they are
                        // written, so Clear does not drop them.
                        if(Queue.Count != 0)
                        {
                            setBlock();
                            raiseOnDataRequested(DeviceCapabilityFlags.QueueWriting);
                            waitBlock();
                        }
                        // Wait for pending request.
                        waitNotRequest();
                        // Clear output and input hardware buffer.
                        VisaMessageDevice.Clear();
                    }
                    finally
                    {
                        // Released on every path, before the pending block check and the base
                        // close, which may need the critical section too.
                        unsetCriticalSection();
                    }
                    // Check for pending block.
                    checkPendingBlockAbort();
                }
                // Base.
                base.Close();
            }
            catch(Exception ex)
            {
                // Close never throws; an exception is kept in _lastException and the session still
                // goes idle and not ready below.
                _lastException = ex;
            }
            // Waitable state after session is closed.
            signalIdle();
            // Runs even when the device or base close threw, so waiting threads are released.
            setNotReady();
        }
        #endregion

        #region Methods.API.Resources
        /// <summary>
        /// Gets a collection of the USB device session string names.
        /// Each string uniquely describes session resource connection.
        /// </summary>
        public static String[] GetResources()
        {
            // The USB resources the driver lists; null when it lists none, which callers handle.
            String[] resources = NationalInstruments.Visa.ResourceManager.Find("USB?*RAW");
            return (resources.Length != 0) ? resources : null;
        }
        #endregion

        #region Dispose.Dispose
        /// <summary>
        /// Releases resources associated with device session.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            // Flags are reset only on the first managed dispose; the native dispose below runs on
            // every call.
            if(!_isDisposed)
            {
                // Managed (wrappers, state flags).
                if(disposing)
                {
                    // Reset flags.
                    _isDisposed =
                    _isOpen =
                        false;
                    setNotReady();
                }
            }
            // Native (IVI.NET session).
            try
            {
                dispose();
                // Marked disposed only when the native dispose succeeded; a failure leaves the
                // flag false.
                _isDisposed = true;
            }
            catch(Exception ex) { _lastException = ex; }
            base.Dispose(disposing);
        }
        #endregion

        #region Methods.ThreadEvents
        /// <summary>
        /// Tries to get exclusive access to IO resource and returns pending data if
        /// maximum of the preallocated byte count is reached.
        /// </summary>
        protected override void WriteDevice(Int32 count)
        {
            // Byte count actually written; it is passed to RemoveFast, which returns the count
            // removed.
            Int32 sizeToWrite=0;
            try
            {
                // Get preferred byte count depending on device HW and SW capabilities.
                Int32 sizeWarrantyHW = VisaMessageDevice.GetAttribute(WarrantyQueueWriteSizeName),
                      sizeWarrantySW = WriteBufferSize;
                // A positive hardware guarantee size sends one chunk of that size; 0 falls back to
                // looping in chunks of the write buffer size.
                if(sizeWarrantyHW > 0)
                {
                    setCriticalSection();
                    try
                    {
                        // In synchronous mode exactly count bytes are sent; otherwise one block of
                        // sizeWarrantyHW bytes, for example 512.
                        sizeToWrite = (Boolean)VisaMessageDevice.GetAttribute(SynchronousIOModeName)
                                    ? VisaMessageDevice.Write(Queue.GetFast(count, true), count)
                                    : VisaMessageDevice.Write(Queue.GetFast(sizeWarrantyHW, true), sizeWarrantyHW);
                    }
                    finally
                    {
                        unsetCriticalSection();
                    }
                    // Bytes are removed only after the write, so a throwing write leaves them
                    // queued.
                    sizeToWrite = Queue.RemoveFast(sizeToWrite);
                    // Reset critical section if no more threads are waiting.
                    if(getQueueConcurrency() == 0)
                    {
                        signalIdle();
                    }
                }
                else // (sizeWarrantyHW == 0)
                {
                    // The inter-packet reserve time that interval and packageDelay use between the
                    // bulk writes below.
                    Single bulkPackageNetSize = 0;
                    // Block and send only if not zero bytes should be sent.
                    if(count > 0)
                    {
                        // Use lock-free inter-BULK-packet reserve interval.
                        interval(ref bulkPackageNetSize);
                        // Use lock.
                        setCriticalSection();
                        try
                        {
                            // count is capped at the queue length, so the loop never asks for more
                            // bytes than are queued.
                            if(Queue.Count < count)
                            {
                                count = Queue.Count;
                            }
                            // Repeats until count bytes are written; for example count 3000 in
                            // synchronous mode is sent as the remaining bytes on each pass.
                            while(sizeToWrite < count)
                            {
                                // Bytes still to be sent in this call, for example 3000 - 1024 = 1976
                                // after the first pass.
                                Int32 rest = count - sizeToWrite;
                                sizeToWrite += (Boolean)VisaMessageDevice.GetAttribute(SynchronousIOModeName)
                                            ? VisaMessageDevice.Write(Queue.GetFast(rest, true), rest)
                                            : VisaMessageDevice.Write(Queue.GetFast(sizeWarrantySW, true), sizeWarrantySW);
                                // packageDelay runs under SyncDeviceIO so the delay between bulk
                                // packets is not interleaved with other device IO.
                                lock(SyncDeviceIO)
                                {
                                    // Make sure next transfer is queued immediately.
                                    packageDelay(ref bulkPackageNetSize);
                                }
                            }
                        }
                        finally
                        {
                            unsetCriticalSection();
                        }
                        // Removes only the bytes reported as written, so an unsent tail stays
                        // queued for the next call.
                        sizeToWrite = Queue.RemoveFast(sizeToWrite);
                        // Reset critical section if no more threads are waiting.
                        if(getQueueConcurrency() == 0)
                        {
                            signalIdle();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                _lastException = ex;
            }
        }
        /// <summary>
        /// Tries to get exclusive access to IO resource and discard pending data.
        /// </summary>
        protected override void FlushDevice()
        {
            // Discarding queued data is done under the critical section so it does not run during
            // a write.
            try
            {
                setCriticalSection();
                Queue.RemoveAllFast();
                unsetCriticalSection();
                // Reset critical section if no more threads are waiting.
                if(getQueueConcurrency() == 0)
                {
                    signalIdle();
                }
            }
            catch(Exception ex)
            {
                _lastException = ex;
            }
        }
        #endregion
    }
}
