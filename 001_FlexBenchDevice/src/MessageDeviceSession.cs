using FlexBench.Device.Visa;
using FlexBench.Primitives;
using NationalInstruments.Visa;
using System;
using System.Collections.Generic;
using System.Threading;


namespace FlexBench.Device
{
    /// <summary>
    /// Message based device IO session: settings, the resource and device it opens, the byte queue
    /// that writes go through, and the critical section and waits that keep the IO in order.
    /// </summary>
    public abstract class MessageDeviceSession : IDisposable
    {
        #region Constants
        /// <summary>
        /// Device capability: byte count the device guarantees to take in one write, 0 for none.
        /// </summary>
        protected const String WarrantyQueueWriteSizeName = "WarrantyQueueWriteSize";
        /// <summary>
        /// Device capability: whether the device writes synchronously.
        /// </summary>
        protected const String SynchronousIOModeName = "SynchronousIOMode";
        #endregion

        #region Fields
        protected IVisaMessageDevice _visaMessageDevice;
        protected Exception _lastException;
        protected Boolean _isNew = true;
        protected Boolean _isDisposed;
        protected Boolean _isOpen;
        protected readonly Object SyncDeviceIO = new Object();
        private readonly Object _criticalSection = new Object();
        private readonly ManualResetEventSlim _idle = new ManualResetEventSlim(true);
        private readonly ManualResetEventSlim _notRequest = new ManualResetEventSlim(true);
        private Int32 _queueConcurrency;
        private Boolean _isReady;
        #endregion

        #region Events
        public event EventHandler<Exception> OnError;
        public event EventHandler<DeviceCapabilityFlags> OnDataRequested;
        public event ServiceRequestEventHandler OnServiceRequest;
        #endregion

        #region Properties
        /// <summary>
        /// Session settings, each with a working default.
        /// </summary>
        public Dictionary<EDeviceSetting, Object> SettingsSession { get; } = new Dictionary<EDeviceSetting, Object>
        {
            [EDeviceSetting.ResourceString] = String.Empty,
            [EDeviceSetting.RequestTimeout] = TimeSpan.FromSeconds(2),
            [EDeviceSetting.NoDelay] = true,
            [EDeviceSetting.TerminationCharacter] = "\n",
            [EDeviceSetting.TerminationCharacterEnable] = false,
            [EDeviceSetting.PacketInterval] = TimeSpan.Zero
        };
        public Boolean IsOpen => _isOpen;
        public Exception LastException => _lastException;
        protected VisaResource Resource { get; private set; } = new VisaResource();
        protected IVisaMessageDevice VisaMessageDevice => _visaMessageDevice;
        protected ByteQueue Queue { get; } = new ByteQueue();
        protected Int32 ReadBufferSize { get; } = 4096;
        protected Int32 WriteBufferSize { get; } = 4096;
        /// <summary>
        /// Smallest block a device without a guaranteed write size is sent.
        /// </summary>
        protected Int32 SizeMin { get; } = 64;
        protected Int32 PeekCounter { get; set; }
        protected Boolean IsAnalyzer { get; set; }
        protected Boolean SendEndStored { get; set; }
        protected ServiceRequestEventHandler ServiceRequestEventHandlerStored { get; set; }
        protected EReceiveEndTerminationMethod ReceiveEndTermination { get; set; }
        protected String TerminationString { get; set; }
        private TimeSpan RequestTimeout => (TimeSpan)SettingsSession[EDeviceSetting.RequestTimeout];
        #endregion

        #region Methods.API.Versions
        /// <summary>
        /// Gets a session setting by its EDeviceSetting name, or null.
        /// </summary>
        public virtual Object GetParameter(String name)
        {
            return Enum.TryParse(name, out EDeviceSetting setting) && setting.ToString() == name && SettingsSession.TryGetValue(setting, out Object value) ? value : null;
        }
        #endregion

        #region Methods.API.Sessions
        /// <summary>
        /// Parses the resource string and opens its device; false while the session is open.
        /// Fails on a malformed resource string and on a device that cannot be opened.
        /// </summary>
        public virtual Boolean Open()
        {
            if(_isOpen)
            {
                return false;
            }
            dispose();
            Resource = VisaResource.Parse((String)SettingsSession[EDeviceSetting.ResourceString]);
            Resource.Device = new VisaDevice(ResourceManager.Open(Resource.ResourceName));
            return true;
        }
        /// <summary>
        /// Releases the device.
        /// </summary>
        public virtual void Close()
        {
            dispose();
            _isOpen = false;
        }
        /// <summary>
        /// Queues data and writes it to the device; true when all of the queue was written.
        /// </summary>
        public Boolean Write(Byte[] data)
        {
            if(!_isReady)
            {
                return false;
            }
            setCriticalSection();
            try
            {
                Queue.AddFast(data);
                return writeQueue();
            }
            finally
            {
                unsetCriticalSection();
            }
        }
        /// <summary>
        /// Discards the data pending in the queue.
        /// </summary>
        public void Flush()
        {
            FlushDevice();
        }
        #endregion

        #region Dispose.Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases resources associated with device session; the device is released by dispose().
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
        }
        /// <summary>
        /// Releases the driver session of the device.
        /// </summary>
        protected void dispose()
        {
            Resource.Device?.Dispose();
            Resource.Device = null;
            _visaMessageDevice = null;
        }
        #endregion

        #region Methods.ThreadEvents
        /// <summary>
        /// Writes up to count queued bytes to the device and removes those written.
        /// </summary>
        protected abstract void WriteDevice(Int32 count);
        /// <summary>
        /// Discards the queued bytes.
        /// </summary>
        protected abstract void FlushDevice();
        /// <summary>
        /// Has WriteDevice write the queue for as long as bytes remain and it makes progress.
        /// </summary>
        private Boolean writeQueue()
        {
            setCriticalSection();
            try
            {
                for(Int32 before = Int32.MaxValue; 0 < Queue.Count && Queue.Count < before; )
                {
                    before = Queue.Count;
                    // Bytes a failed WriteDevice took and did not remove are handed out again.
                    Queue.RemoveFast(0);
                    WriteDevice(before);
                }
                return Queue.Count == 0;
            }
            finally
            {
                unsetCriticalSection();
            }
        }
        protected void raiseOnError(Exception ex)
        {
            OnError?.Invoke(this, ex);
        }
        /// <summary>
        /// Tells the owner what the device asks for; QueueWriting also writes what is queued.
        /// </summary>
        protected void raiseOnDataRequested(DeviceCapabilityFlags flags)
        {
            _notRequest.Reset();
            try
            {
                OnDataRequested?.Invoke(this, flags);
                if(flags.HasFlag(DeviceCapabilityFlags.QueueWriting))
                {
                    writeQueue();
                }
            }
            finally
            {
                _notRequest.Set();
            }
        }
        /// <summary>
        /// Raises the session's service request event for the device's one.
        /// </summary>
        protected void serviceRequestEvent(Object sender, EventArgs e)
        {
            OnServiceRequest?.Invoke(this, e);
        }
        #endregion

        #region Methods.Synchronization
        /// <summary>
        /// Enters the reentrant critical section of the device IO.
        /// </summary>
        protected void setCriticalSection()
        {
            Interlocked.Increment(ref _queueConcurrency);
            Monitor.Enter(_criticalSection);
            Interlocked.Decrement(ref _queueConcurrency);
        }
        protected void unsetCriticalSection()
        {
            Monitor.Exit(_criticalSection);
        }
        /// <summary>
        /// Count of threads waiting for the critical section.
        /// </summary>
        protected Int32 getQueueConcurrency()
        {
            return Volatile.Read(ref _queueConcurrency);
        }
        /// <summary>
        /// Marks the session idle, which releases a waitBlock.
        /// </summary>
        protected void signalIdle()
        {
            _idle.Set();
        }
        /// <summary>
        /// Marks a block pending until the session goes idle.
        /// </summary>
        protected void setBlock()
        {
            _idle.Reset();
        }
        /// <summary>
        /// Waits, at most the request timeout, for the session to go idle.
        /// </summary>
        protected Boolean waitBlock()
        {
            return _idle.Wait(RequestTimeout);
        }
        /// <summary>
        /// Releases a block still pending.
        /// </summary>
        protected void checkPendingBlockAbort()
        {
            signalIdle();
        }
        /// <summary>
        /// Waits, at most the request timeout, until no data request is in progress.
        /// </summary>
        protected Boolean waitNotRequest()
        {
            return _notRequest.Wait(RequestTimeout);
        }
        protected void setReady()
        {
            _isReady = true;
        }
        protected void setNotReady()
        {
            _isReady = false;
        }
        /// <summary>
        /// Gets the USB packet interval, in milliseconds, into bulkPackageNetSize.
        /// </summary>
        protected void interval(ref Single bulkPackageNetSize)
        {
            bulkPackageNetSize = (Single)((TimeSpan)SettingsSession[EDeviceSetting.PacketInterval]).TotalMilliseconds;
        }
        /// <summary>
        /// Waits the packet interval got by interval; no wait at zero.
        /// </summary>
        protected void packageDelay(ref Single bulkPackageNetSize)
        {
            if(bulkPackageNetSize > 0)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(bulkPackageNetSize));
            }
        }
        #endregion
    }
}
