// Stand-in for the attribute identifiers of the NI-VISA .NET driver, which no registry serves
// here: only the attributes the FlexBench sessions set or read.
namespace NationalInstruments.Visa
{
    /// <summary>
    /// Attributes of an open resource, kept by the driver session under their names.
    /// </summary>
    public enum ResourceAttribute
    {
        MaximumPendingReads,
        GpibEnableSystemController,
        SuppressEndEnabled,
        /// <summary>
        /// Send timeout of a TCP/IP socket resource, in milliseconds.
        /// </summary>
        SocketSendTimeout,
        /// <summary>
        /// Whether a TCP/IP socket resource sends without delay.
        /// </summary>
        SocketNoDelayEnabled
    }
}
