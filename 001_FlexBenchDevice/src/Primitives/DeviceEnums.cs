using System;


namespace FlexBench.Primitives
{
    /// <summary>
    /// Settings of a device session, kept by value in its SettingsSession.
    /// </summary>
    public enum EDeviceSetting
    {
        /// <summary>
        /// VISA resource string (String) of the device to open.
        /// </summary>
        ResourceString,
        /// <summary>
        /// Timeout (TimeSpan) of a device request and of the session's waits.
        /// </summary>
        RequestTimeout,
        /// <summary>
        /// Whether TCP/IP sends without delay (Boolean).
        /// </summary>
        NoDelay,
        /// <summary>
        /// Termination string (String).
        /// </summary>
        TerminationCharacter,
        /// <summary>
        /// Whether the termination character ends a read (Boolean).
        /// </summary>
        TerminationCharacterEnable,
        /// <summary>
        /// Interval (TimeSpan) kept between USB bulk packets; zero sends them back to back.
        /// </summary>
        PacketInterval
    }

    /// <summary>
    /// Methods that end a received message.
    /// </summary>
    public enum EReceiveEndTerminationMethod
    {
        none
    }

    /// <summary>
    /// Capabilities a device session asks its owner to serve.
    /// </summary>
    [Flags]
    public enum DeviceCapabilityFlags
    {
        /// <summary>
        /// Queued bytes are to be written to the device.
        /// </summary>
        QueueWriting = 1
    }

    /// <summary>
    /// USB interface protocols.
    /// </summary>
    public enum EInterfaceProtocol
    {
        Device = 0
    }
}
