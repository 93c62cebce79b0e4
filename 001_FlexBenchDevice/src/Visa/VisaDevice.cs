using NationalInstruments.Visa;
using System;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// Control transfer settings of a device.
    /// </summary>
    public class ControlTransfer
    {
        public Int32 BufferSize { get; set; }
    }

    /// <summary>
    /// Opened VISA device with the identity its driver reports, and its views for IO.
    /// </summary>
    public class VisaDevice : IDisposable
    {
        #region Fields
        private readonly Session _session;
        private MessageBasedSession _messageBasedSession;
        private GpibSession _gpibSession;
        #endregion

        #region Constructors
        internal VisaDevice(Session session)
        {
            _session = session;
        }
        #endregion

        #region Properties
        public String ResourceString => _session.ResourceName;
        public String ResourceName => _session.ResourceName;
        public String ManufacturerName => (String)_session.GetAttribute("ManufacturerId");
        public String ModelCode => (String)_session.GetAttribute("ModelCode");
        public String SerialNumber => (String)_session.GetAttribute("SerialNumber");
        public Int32 BoardNumber => getNumber("BoardNumber", 0);
        public Int32 SecondaryAddress => getNumber("SecondaryAddress", 0);
        public Int32 InterfaceNumber => getNumber("InterfaceNumber", -1);
        /// <summary>
        /// USB interface protocol, where the driver reports one.
        /// </summary>
        public Object Protocol => _session.GetAttribute("Protocol");
        public String HardwareInterface => (String)_session.GetAttribute("HardwareInterface");
        public String ResourceClass => (String)_session.GetAttribute("ResourceClass");
        public String ResourceType => HardwareInterface + " " + ResourceClass;
        /// <summary>
        /// Name and version of the driver that opened the device.
        /// </summary>
        public String ResourceManager => typeof(Session).Assembly.GetName().Name;
        public String ResourceVersion => typeof(Session).Assembly.GetName().Version.ToString();
        public ControlTransfer ControlTransfer { get; } = new ControlTransfer();
        #endregion

        #region Methods
        public Object GetAttribute(ResourceAttribute attribute)
        {
            return ToMessageBasedSession().GetAttribute(attribute);
        }
        public MessageBasedSession ToMessageBasedSession()
        {
            return _messageBasedSession ??= new MessageBasedSession(_session);
        }
        public GpibSession ToGpibSession()
        {
            return _gpibSession ??= new GpibSession(_session);
        }
        /// <summary>
        /// Releases the driver session, and with it the device's lock.
        /// </summary>
        public void Dispose()
        {
            _session.Dispose();
        }
        private Int32 getNumber(String name, Int32 none)
        {
            return Int32.TryParse((String)_session.GetAttribute(name), out Int32 number) ? number : none;
        }
        #endregion
    }
}
