// Stand-in for the resource manager of the NI-VISA .NET driver: opens a resource by its name and
// lists the resources attached. TCP/IP sockets connect for real; GPIB and USB reach the in-memory
// instruments of Instrument.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace NationalInstruments.Visa
{
    public static class ResourceManager
    {
        // Names of the fields after the interface, by position, in the resource name of each bus.
        private static readonly Dictionary<String, String[]> Fields = new Dictionary<String, String[]>
        {
            ["GPIB"] = new[] { "PrimaryAddress", "SecondaryAddress" },
            ["TCPIP"] = new[] { "Host", "Port" },
            ["USB"] = new[] { "ManufacturerId", "ModelCode", "SerialNumber", "InterfaceNumber" }
        };

        /// <summary>
        /// Opens a session to a resource named as interface[board]::fields::class.
        /// </summary>
        public static Session Open(String resourceName)
        {
            String[] fields = resourceName.Split(new[] { "::" }, StringSplitOptions.None);
            Match bus = Regex.Match(fields[0], @"^([A-Za-z]+)(\d*)$");
            String hardware = bus.Groups[1].Value.ToUpperInvariant();
            if(!bus.Success || fields.Length < 3 || !Fields.ContainsKey(hardware))
                throw new ArgumentException("Resource name not understood: " + resourceName + ".", nameof(resourceName));
            var attributes = new Dictionary<String, Object>
            {
                ["HardwareInterface"] = hardware,
                ["BoardNumber"] = bus.Groups[2].Value,
                ["ResourceClass"] = fields[fields.Length - 1].ToUpperInvariant()
            };
            for(Int32 i = 1; i < fields.Length - 1 && i <= Fields[hardware].Length; i++)
            {
                if(fields[i].Length > 0)
                    attributes[Fields[hardware][i - 1]] = fields[i];
            }
            if(hardware != "TCPIP")
                return new Session(resourceName, attributes, Instrument.Get(resourceName), null);
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect((String)attributes["Host"], Int32.Parse((String)attributes["Port"]));
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            return new Session(resourceName, attributes, Instrument.Find(resourceName), socket);
        }

        /// <summary>
        /// Names of the attached resources that match a pattern in which ?* stands for any text,
        /// such as GPIB?*INSTR.
        /// </summary>
        public static String[] Find(String pattern)
        {
            var match = new Regex("^" + Regex.Escape(pattern).Replace(@"\?\*", ".*") + "$", RegexOptions.IgnoreCase);
            return Instrument.Names().Where(name => match.IsMatch(name)).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }
    }
}
