using FlexBench.Primitives;
using System;
using System.Collections.Generic;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// GPIB connection based VISA device IO session that mainly handles Unicode string data
    /// with the built-in interface that uses native IVI.NET driver.
    /// </summary>
    public class VGPIBSession : MessageDeviceSession
    {
        #region Methods.API.Versions
        /// <summary>
        /// Gets device resource string by index with VISA syntax of:
        /// GPIB[board]::primary address[::secondary address]::INSTR:LockUsername::LockKey::LockTimeout_ms
        /// </summary>
        public override Object GetParameter(string name)
        {
            try
            {
                switch(name)
                {
                    // Device.
                    case "Device.ResourceString": return (Resource.Device != null) ? Resource.Device.ResourceString : null;
                    case "Device.ManufacturerName": return (Resource.Device != null) ? Resource.Device.ManufacturerName : null;
                    case "Device.ModelCode": return (Resource.Device != null) ? Resource.Device.ModelCode : null;
                    case "Device.SerialNumber": return (Resource.Device != null) ? Resource.Device.SerialNumber : null;
                    // GPIB resource.
                    case "GPIB.BoardNumber":
                        return (Resource.Device != null) ? Resource.Device.BoardNumber : null;
                    case "GPIB.PrimaryAddress":
                        return Resource.Address;
                    case "GPIB.SecondaryAddress":
                        return (Resource.Device != null) ? Resource.Device.SecondaryAddress : 0;
                    case "GPIB.HardwareInterface":
                        return (Resource.Device != null) ? Resource.Device.HardwareInterface : null;
                    case "GPIB.ResourceClass":
                        return (Resource.Device != null) ? Resource.Device.ResourceClass : null;
                    case "GPIB.ResourceManager":
                        return (Resource.Device != null) ? Resource.Device.ResourceManager : null;
                    case "GPIB.ResourceName":
                        return (Resource.Device != null) ? Resource.Device.ResourceName : null;
                    case "GPIB.ResourceType":
                        return (Resource.Device != null) ? Resource.Device.ResourceType : null;
                    case "GPIB.ResourceVersion":
                        return (Resource.Device != null) ? Resource.Device.ResourceVersion : null;
                }
            }
            catch(Exception ex)
            {
                _lastException = ex;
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
            // Taken before base.Open and held for the whole open; the finally block always
            // releases it.
            setCriticalSection();
            try
            {
                // Super class for read/write buffers and queues.
                if(!base.Open())
                {
                    throw new InvalidOperationException("Failed to do common open procedure.");
                }
                // Native driver device IO session.
                MessageBasedSession ses = Resource.Device.ToMessageBasedSession();
                ses.TimeoutMilliseconds = (Int32)((TimeSpan)SettingsSession[EDeviceSetting.RequestTimeout]).TotalMilliseconds;
                // No lock and no configuration loading, unlike the USB session.
                ses.AccessMode = AccessModes.None;
                _visaMessageDevice = ses;
                // Buffer sizes.
                Resource.Device.ControlTransfer.BufferSize = ReadBufferSize;
                ses.ReceiveBufferSize = ReadBufferSize;
                ses.SendBufferSize = WriteBufferSize;
                // Set attributes that allow reading and writing past 4k, as some instruments have bufferes larger than this.
                VisaMessageDevice.SetAttribute(NationalInstruments.Visa.ResourceAttribute.MaximumPendingReads, long.MaxValue);
                // The session does not act as GPIB system controller.
                VisaMessageDevice.SetAttribute(NationalInstruments.Visa.ResourceAttribute.GpibEnableSystemController, false);
                // Clear everything.
                if (!IsAnalyzer)
                    ses.Clear();
                // IO notification setup.
                SendEndStored = VisaMessageDevice.GetAttribute(NationalInstruments.Visa.ResourceAttribute.SuppressEndEnabled);
                // The handler is stored so Close can unsubscribe the same delegate instance.
                ServiceRequestEventHandler deleg = new ServiceRequestEventHandler(serviceRequestEvent);
                Resource.Device.ToGpibSession().OnServiceRequest += deleg;
                ServiceRequestEventHandlerStored = deleg;
                PeekCounter = ReadBufferSize - 1;
                // Device state,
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
                // Unlike the USB and TCP sessions, a failed open is also reported through the
                // error event.
                raiseOnError(ex);
            }
            finally
            {
                unsetCriticalSection();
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
                    // Clears the hardware buffers without first draining the queue, so queued
                    // bytes are dropped.
                    setCriticalSection();
                    try
                    {
                        // Clear output and input hardware buffer.
                        VisaMessageDevice.Clear();
                        // Unbind event notification, close IVI.NET session.
                        VisaMessageDevice.SetAttribute(NationalInstruments.Visa.ResourceAttribute.SuppressEndEnabled, SendEndStored);
                        // Detaches the stored handler; if Open failed before storing it, it is
                        // null and the removal has no effect.
                        Resource.Device.ToGpibSession().OnServiceRequest -= ServiceRequestEventHandlerStored;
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
            setNotReady();
        }
        #endregion

        #region Methods.API.Resources
        /// <summary>
        /// Gets a collection of the GPIB device session string names.
        /// Each string uniquely describes session resource connection.
        /// </summary>
        public static String[] GetResources()
        {
            // The GPIB resources the driver lists; null when it lists none, which callers handle.
            String[] resources = NationalInstruments.Visa.ResourceManager.Find("GPIB?*INSTR");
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
            // Bytes actually written; RemoveFast drops only these from the queue.
            Int32 sizeToWrite=0;
            try
            {
                // Get preferred byte count depending on hardware capabilities.
                Int32 sizeWarranty = VisaMessageDevice.GetAttribute(WarrantyQueueWriteSizeName);
                // Block and send.
                setCriticalSection();
                try
                {
                    // A positive guarantee size sends one chunk of that size; otherwise the loop below
                    // writes blocks of at least SizeMin bytes.
                    if(sizeWarranty > 0)
                    {
                        sizeToWrite = (Boolean)VisaMessageDevice.GetAttribute(SynchronousIOModeName)
                                    ? VisaMessageDevice.Write(Queue.GetFast(count, true), count)
                                    : VisaMessageDevice.Write(Queue.GetFast(sizeWarranty, true), sizeWarranty);
                    }
                    else
                    {
                        // Here sizeWarranty becomes SizeMin, so in asynchronous mode each pass writes
                        // SizeMin bytes.
                        Int32 sizeMin = SizeMin,
                              sizeToSend = 0;
                        sizeWarranty = sizeMin;
                        // With count 0 or less the loop does not run and nothing is written.
                        while(sizeToWrite < count)
                        {
                            // Block.
                            Int32 rest = count - sizeToWrite;
                            // At least SizeMin bytes are asked for per pass, and the queue hands out
                            // no more than it holds; for example rest 10 with SizeMin 64 sends 10.
                            sizeToSend = rest > sizeMin ? rest : sizeMin;
                            sizeToWrite += (Boolean)VisaMessageDevice.GetAttribute(SynchronousIOModeName)
                                        ? VisaMessageDevice.Write(Queue.GetFast(sizeToSend, true), sizeToSend)
                                        : VisaMessageDevice.Write(Queue.GetFast(sizeWarranty, true), sizeWarranty);
                        }
                    }
                }
                finally
                {
                    // Released on every path, before the queue removal and the idle signal;
                    // a failed write leaves its bytes queued.
                    unsetCriticalSection();
                }
                // Remove bytes from queue.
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
