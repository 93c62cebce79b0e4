namespace FlexBench.Device.Generic
{
    /// <summary>
    /// Serial event types returned with serial enable event.
    /// </summary>
    public enum GSerialSessionEventType
    {
        /// <summary>
        /// Values mirror SerialEventType in FlexBench.Device.Visa one for one, so a cast between
        /// the two enums keeps the meaning.
        /// </summary>
        DataReceived = 1073684533,
        Break = 1073684515,
        ClearToSend = 1073684521,
        DataCarrierDetect = 1073684524,
        DataSetReady = 1073684522,
        RingIndicator = 1073684526
    }
}
