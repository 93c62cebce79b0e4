using System;
using System.Text.RegularExpressions;


namespace FlexBench.Device.Visa
{
    /// <summary>
    /// VISA resource of a device session, parsed from its resource string, and the device opened
    /// on it.
    /// </summary>
    public class VisaResource
    {
        #region Fields
        // GPIB[board]::primary[::secondary]::INSTR, TCPIP[board]::host::port::SOCKET or
        // USB[board]::MID[::PID[::SN[::[INTFC]]]]::RAW, each with an optional lock part
        // [:LockUsername::LockKey::LockTimeout_ms]
        private static readonly Regex Syntax = new Regex(
            @"^(?:(?<name>GPIB\d*::(?<address>\d+)(?:::\d+)?::(?<protocol>INSTR))" +
            @"|(?<name>TCPIP\d*::(?<host>[^:]+)::(?<port>\d+)::(?<protocol>SOCKET))" +
            @"|(?<name>USB\d*::[^:]+(?:::[^:]+(?:::[^:]+(?:::(?<interface>-?\d*))?)?)?::(?<protocol>RAW)))" +
            @"(?::(?<alias>[^:]*)::[^:]*::\d+)?$",
            RegexOptions.IgnoreCase);
        #endregion

        #region Properties
        /// <summary>
        /// Resource name the driver opens: the resource string without its lock part.
        /// </summary>
        public String ResourceName { get; private set; }
        /// <summary>
        /// GPIB primary address.
        /// </summary>
        public Int32 Address { get; private set; }
        public String Host { get; private set; }
        public Int32 Port { get; private set; }
        /// <summary>
        /// Resource class: INSTR, SOCKET or RAW.
        /// </summary>
        public String Protocol { get; private set; }
        /// <summary>
        /// Lock user name of the resource string, null where it has no lock part.
        /// </summary>
        public String Alias { get; private set; }
        /// <summary>
        /// USB interface number, -1 where the resource string has none.
        /// </summary>
        public Int32 InterfaceNumber { get; private set; } = -1;
        /// <summary>
        /// Device opened on the resource, null while none is.
        /// </summary>
        public VisaDevice Device { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Parses a resource string; fails on an empty or malformed one.
        /// </summary>
        public static VisaResource Parse(String resourceString)
        {
            Match match = Syntax.Match(resourceString ?? String.Empty);
            if(!match.Success)
            {
                throw new FormatException("Malformed VISA resource string: '" + resourceString + "'.");
            }
            return new VisaResource
            {
                ResourceName = match.Groups["name"].Value,
                Address = getNumber(match.Groups["address"], 0),
                Host = match.Groups["host"].Success ? match.Groups["host"].Value : null,
                Port = getNumber(match.Groups["port"], 0),
                Protocol = match.Groups["protocol"].Value.ToUpperInvariant(),
                Alias = match.Groups["alias"].Success ? match.Groups["alias"].Value : null,
                InterfaceNumber = getNumber(match.Groups["interface"], -1)
            };
        }
        private static Int32 getNumber(Group group, Int32 none)
        {
            return Int32.TryParse(group.Value, out Int32 number) ? number : none;
        }
        #endregion
    }
}
