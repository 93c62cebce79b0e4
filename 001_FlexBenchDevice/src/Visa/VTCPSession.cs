using FlexBench.Primitives;
using System;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// TCP/IP connection based VISA device IO session that mainly handles binary IO data
    /// with built-in interface that uses native IVI.NET driver.
    /// </summary>
    public class VTCPSession : MessageDeviceSession
    {
        #region Methods.API.Versions
        /// <summary>
        /// Gets device resource string by index with VISA syntax of:
        /// TCPIP[board]::host address::port::SOCKET:LockUsername::LockKey::LockTimeout_ms
        /// </summary>
        public override Object GetParameter(string name)
        {
            // No try/catch here, so an exception from the socket timeout read reaches the caller;
            // the critical section is released on every path.
            switch(name)
            {
                // Device.
                case "Device.ResourceString": return (Resource.Device != null) ? Resource.Device.ResourceString : null;
                case "Device.ManufacturerName": return (Resource.Device != null) ? Resource.Device.ManufacturerName : null;
                case "Device.ModelCode": return (Resource.Device != null) ? Resource.Device.ModelCode : null;
                case "Device.SerialNumber": return (Resource.Device != null) ? Resource.Device.SerialNumber : null;
                // TCP(IP) attributes.
                case "TCPIP.BoardNumber":
                    return (Resource.Device != null) ? Resource.Device.BoardNumber : null;
                case "TCPIP.HardwareInterface":
                    return (Resource.Device != null) ? Resource.Device.HardwareInterface : null;
                case "TCPIP.Host":
                    // Host, Alias, Port and Protocol come from Resource itself and are returned even
                    // with no device bound.
                    return Resource.Host;
                case "TCPIP.LockUsername":
                    return Resource.Alias;
                case "TCPIP.Port":
                    return Resource.Port;
                case "TCPIP.Protocol":
                    return Resource.Protocol;
                case "TCPIP.ResourceClass":
                    return (Resource.Device != null) ? Resource.Device.ResourceClass : null;
                case "TCPIP.ResourceManager":
                    return (Resource.Device != null) ? Resource.Device.ResourceManager : null;
                case "TCPIP.ResourceName":
                    return (Resource.Device != null) ? Resource.Device.ResourceName : null;
                case "TCPIP.ResourceType":
                    return (Resource.Device != null) ? Resource.Device.ResourceType : null;
                case "TCPIP.ResourceVersion":
                    return (Resource.Device != null) ? Resource.Device.ResourceVersion : null;
                case "TCPIP.SocketSendTimeoutMilliseconds":
                    setCriticalSection();
                    try
                    {
                        // Read under the critical section; Resource.Device is not null-checked, so a
                        // missing device throws.
                        return Resource.Device.GetAttribute(NationalInstruments.Visa.ResourceAttribute.SocketSendTimeout);
                    }
                    finally
                    {
                        unsetCriticalSection();
                    }
            }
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
                    throw new InvalidOperationException("Failed to do common open procedure.");
                }
                // Native driver IO session.
                _visaMessageDevice = Resource.Device.ToMessageBasedSession();
                VisaMessageDevice.TimeoutMilliseconds = (Int32)((TimeSpan)SettingsSession[EDeviceSetting.RequestTimeout]).TotalMilliseconds;
                // Attributes.
                VisaMessageDevice.SetAttribute(NationalInstruments.Visa.ResourceAttribute.SocketSendTimeout, 100);
                // Taken from the NoDelay setting; the cast throws if that setting is not a
                // Boolean.
                VisaMessageDevice.SetAttribute(NationalInstruments.Visa.ResourceAttribute.SocketNoDelayEnabled, (Boolean)SettingsSession[EDeviceSetting.NoDelay]);
                // Buffer sizes.
                VisaMessageDevice.ReceiveBufferSize = ReadBufferSize;
                VisaMessageDevice.SendBufferSize = WriteBufferSize;
                VisaMessageDevice.Clear();
                // Read notification.
                PeekCounter = ReadBufferSize - 1;
                // In the IVI.NET driver, there are no literals, as strings are plugged via TCP/IP as-is.
                // The configured termination string is split on the session termination character
                // and joined again, which removes every occurrence of that character; for example
                // "a\nb" with '\n' gives "ab".
                String[] ss = ((String)SettingsSession[EDeviceSetting.TerminationCharacter]).Split(VisaMessageDevice.TerminationCharacter);
                VisaMessageDevice.TerminationCharacterEnabled = (Boolean)SettingsSession[EDeviceSetting.TerminationCharacterEnable];
                // No termination method is applied on receive; only TerminationString keeps the
                // setting.
                ReceiveEndTermination = EReceiveEndTerminationMethod.none;
                TerminationString = String.Concat(ss);
                // Device state.
                _isNew =
                _isDisposed =
                    false;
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
                    // Clears the hardware buffers without draining the queue, so queued bytes are
                    // dropped.
                    setCriticalSection();
                    try
                    {
                        // Clear output and input hardware buffer.
                        VisaMessageDevice.Clear();
                    }
                    finally
                    {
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
                _lastException = ex;
            }
            // Waitable state after session is closed.
            signalIdle();
            // Runs even if the close threw, so waiters are released.
            setNotReady();
        }
        #endregion

        #region Methods.API.Resources
        /// <summary>
        /// Gets a collection of the TCP/IP device session string names.
        /// Each string uniquely describes session resource connection.
        /// </summary>
        public static String[] GetResources()
        {
            // The TCP/IP resources the driver lists; null when it lists none, which callers handle.
            String[] resources = NationalInstruments.Visa.ResourceManager.Find("TCPIP?*SOCKET");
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
            // Stays 0 when the queue is empty, so RemoveFast removes nothing.
            Int32 sizeToWrite=0;
            try
            {
                // Get preferred byte count depending on device HW and SW capabilities.
                Int32 sizeWarrantyHW = VisaMessageDevice.GetAttribute(WarrantyQueueWriteSizeName),
                      sizeWarrantySW = WriteBufferSize;
                // Non-atomic.
                setCriticalSection();
                try
                {
                    // Writes once per call at most: count bytes in synchronous mode, otherwise a
                    // single block the size of the write buffer.
                    if(0 < Queue.Count)
                    {
                        sizeToWrite = (Boolean)VisaMessageDevice.GetAttribute(SynchronousIOModeName)
                                    ? VisaMessageDevice.Write(Queue.GetFast(count, true), count)
                                    : VisaMessageDevice.Write(Queue.GetFast(sizeWarrantySW, true), sizeWarrantySW);
                    }
                }
                finally
                {
                    // Released on every path; a failed write leaves its bytes queued.
                    unsetCriticalSection();
                }
                // Extract bytes from queue.
                sizeToWrite = Queue.RemoveFast(sizeToWrite);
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
        /// <summary>
        /// Tries to get exclusive access to IO resource and discard pending data.
        /// </summary>
        protected override void FlushDevice()
        {
            try
            {
                // Discarding queued data is done under the critical section so it does not run
                // during a write.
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
