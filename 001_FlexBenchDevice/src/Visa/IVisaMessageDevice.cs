using NationalInstruments.Visa;
using System;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// Message based VISA device IO that a device session writes through.
    /// </summary>
    public interface IVisaMessageDevice
    {
        #region Properties
        /// <summary>
        /// Timeout of an IO operation, in milliseconds.
        /// </summary>
        Int32 TimeoutMilliseconds { get; set; }
        Int32 ReceiveBufferSize { get; set; }
        Int32 SendBufferSize { get; set; }
        Char TerminationCharacter { get; set; }
        Boolean TerminationCharacterEnabled { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Clears the output and input buffers of the device.
        /// </summary>
        void Clear();
        /// <summary>
        /// Writes up to count bytes of buffer and returns the count written.
        /// </summary>
        Int32 Write(Byte[] buffer, Int32 count);
        /// <summary>
        /// Gets a driver attribute.
        /// </summary>
        dynamic GetAttribute(ResourceAttribute attribute);
        /// <summary>
        /// Gets a device capability by its name.
        /// </summary>
        dynamic GetAttribute(String name);
        /// <summary>
        /// Sets a driver attribute.
        /// </summary>
        void SetAttribute(ResourceAttribute attribute, Object value);
        #endregion
    }
}
