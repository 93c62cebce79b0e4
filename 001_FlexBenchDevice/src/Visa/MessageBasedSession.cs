/*
 * Adapts one driver session to IVisaMessageDevice. Clear, Write and attribute reads and writes go
 * straight to the wrapped session. Timeout, buffer sizes and termination settings are only held as
 * properties here. Setting AccessMode locks or unlocks the driver resource.
 */
using NationalInstruments.Visa;
using System;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// Message based IO session on a driver session, with the access mode it was opened in.
    /// </summary>
    public class MessageBasedSession : IVisaMessageDevice
    {
        #region Fields
        private readonly Session _session;
        private AccessModes _accessMode;
        #endregion

        #region Constructors
        internal MessageBasedSession(Session session)
        {
            _session = session;
        }
        #endregion

        #region Properties
        public Int32 TimeoutMilliseconds { get; set; }
        public Int32 ReceiveBufferSize { get; set; }
        public Int32 SendBufferSize { get; set; }
        public Char TerminationCharacter { get; set; } = '\n';
        public Boolean TerminationCharacterEnabled { get; set; }
        /// <summary>
        /// Access mode; ExclusiveLock locks the resource in the driver, and fails while another
        /// session holds that lock.
        /// </summary>
        public AccessModes AccessMode
        {
            get => _accessMode;
            // The mode is stored only after Lock or Unlock returns, so a lock that fails leaves
            // the earlier mode in place. Any mode without ExclusiveLock, None included, calls
            // Unlock, even when no lock is held.
            set
            {
                if(value.HasFlag(AccessModes.ExclusiveLock))
                {
                    _session.Lock();
                }
                else
                {
                    _session.Unlock();
                }
                _accessMode = value;
            }
        }
        #endregion

        #region Methods
        public void Clear()
        {
            _session.Clear();
        }
        public Int32 Write(Byte[] buffer, Int32 count)
        {
            // Count is capped at the buffer length, so count 10 on a 4-byte buffer writes at most
            // 4 bytes.
            return _session.Write(buffer, Math.Min(count, buffer.Length));
        }
        public dynamic GetAttribute(ResourceAttribute attribute)
        {
            // The enum member's name is what the driver session is asked for.
            return _session.GetAttribute(attribute.ToString());
        }
        public dynamic GetAttribute(String name)
        {
            return _session.GetAttribute(name);
        }
        public void SetAttribute(ResourceAttribute attribute, Object value)
        {
            _session.SetAttribute(attribute.ToString(), value);
        }
        #endregion
    }
}
