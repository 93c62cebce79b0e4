using System;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// Access modes used when a VISA session is opened.
    /// </summary>
    [Flags]
    public enum AccessModes
    {
        /// <summary>
        /// Flags enum: members combine bitwise, as the USB session does with ExclusiveLock |
        /// LoadConfig, which gives 5.
        /// </summary>
        None = 0,
        ExclusiveLock = 1,
        LoadConfig = 4
    }

    /// <summary>
    /// State of a serial control line.
    /// </summary>
    public enum LineState
    {
        /// <summary>
        /// Unknown sits below zero so that Unasserted and Asserted keep the values 0 and 1.
        /// </summary>
        Unknown = -1,
        Unasserted = 0,
        Asserted = 1
    }

    /// <summary>
    /// Serial event types returned with serial enable event.
    /// </summary>
    public enum SerialEventType
    {
        /// <summary>
        /// Same numeric values as GSerialSessionEventType, so a value cast from one enum to the
        /// other keeps its meaning.
        /// </summary>
        DataReceived = 1073684533,
        Break = 1073684515,
        ClearToSend = 1073684521,
        DataCarrierDetect = 1073684524,
        DataSetReady = 1073684522,
        RingIndicator = 1073684526
    }

    /// <summary>
    /// Serial flow control methods.
    /// </summary>
    [Flags]
    public enum SerialFlowControl
    {
        /// <summary>
        /// Flags enum: methods may be combined, for example XOnXOff | RtsCts gives 3, and None (0)
        /// means no flow control.
        /// </summary>
        None = 0,
        XOnXOff = 1,
        RtsCts = 2,
        DtrDsr = 4
    }

    /// <summary>
    /// Serial parity modes.
    /// </summary>
    public enum SerialParity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }

    /// <summary>
    /// Serial stop bit counts.
    /// </summary>
    public enum SerialStopBits
    {
        /// <summary>
        /// One is 0, not 1, so casting a stop bit count to this enum gives the wrong member; Two is
        /// 2 but OneAndOneHalf is 1.
        /// </summary>
        One = 0,
        OneAndOneHalf = 1,
        Two = 2
    }

    /// <summary>
    /// Serial read and write termination methods.
    /// </summary>
    public enum SerialTerminationMethod
    {
        None = 0,
        HighestBit = 1,
        TerminationCharacter = 2,
        Break = 3
    }

    /// <summary>
    /// VISA event types.
    /// </summary>
    public enum VisaEventType : uint
    {
        /// <summary>
        /// Backed by uint because Trigger and VxiVmeInterrupt are above Int32.MaxValue and would
        /// not fit a signed int.
        /// </summary>
        Custom = 0u,
        ServiceRequest = 1073684491u,
        Clear = 1073684493u,
        GpibControllerInCharge = 1073684498u,
        GpibTalk = 1073684499u,
        GpibListen = 1073684500u,
        VxiVmeSystemFailure = 1073684509u,
        VxiVmeSystemReset = 1073684510u,
        VxiSignalProcessor = 1073684512u,
        PxiInterrupt = 1073684514u,
        UsbInterrupt = 1073684535u,
        AllEnabled = 1073709055u,
        Trigger = 3221168138u,
        VxiVmeInterrupt = 3221168161u
    }

    /// <summary>
    /// Serial wire modes.
    /// </summary>
    public enum WireMode : short
    {
        /// <summary>
        /// Backed by short; Unknown is -1 and the RS-232 modes start at 128, apart from the RS-485
        /// modes at 0 to 3.
        /// </summary>
        Unknown = -1,
        Rs485Wire4 = 0,
        Rs485Wire2DtrEcho = 1,
        Rs485Wire2DtrControl = 2,
        Rs485Wire2Auto = 3,
        Rs232Dte = 128,
        Rs232Dce = 129,
        Rs232Auto = 130
    }
}
