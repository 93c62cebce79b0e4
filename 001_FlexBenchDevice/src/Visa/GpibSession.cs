using NationalInstruments.Visa;
using System;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// Handles a service request of a device.
    /// </summary>
    public delegate void ServiceRequestEventHandler(Object sender, EventArgs e);

    /// <summary>
    /// GPIB view of a device, which tells of its service requests.
    /// </summary>
    public class GpibSession
    {
        #region Constructors
        internal GpibSession(Session session)
        {
            session.ServiceRequest += (sender, e) => OnServiceRequest?.Invoke(this, e);
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when the device requests service.
        /// </summary>
        public event ServiceRequestEventHandler OnServiceRequest;
        #endregion
    }
}
