// Stand-in for the instruments on the GPIB and USB buses, which do not exist here: an in-memory
// instrument that its caller makes present, keeps what is written to it and raises a service
// request when told; a USB instrument also reports its interface protocol. Made present under a
// TCP/IP socket resource name, it only lists that resource and gives its write capabilities; the
// bytes then go over a real TCP connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.Visa
{
    public sealed class Instrument : IDisposable
    {
        private static readonly Dictionary<String, Instrument> Present = new Dictionary<String, Instrument>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Byte[]> _writes = new List<Byte[]>();

        private Instrument(String resourceName, Int32 warrantyQueueWriteSize, Boolean synchronousIO, Int32 protocol)
        {
            ResourceName = resourceName;
            WarrantyQueueWriteSize = warrantyQueueWriteSize;
            SynchronousIO = synchronousIO;
            Protocol = protocol;
        }

        /// <summary>
        /// Makes an instrument present under a resource name such as GPIB0::5::INSTR. The device
        /// guarantees writes of warrantyQueueWriteSize bytes (0 for none) and writes synchronously
        /// or not. A USB instrument reports protocol as its interface protocol.
        /// </summary>
        public static Instrument Add(String resourceName, Int32 warrantyQueueWriteSize = 0, Boolean synchronousIO = true, Int32 protocol = 0)
        {
            var instrument = new Instrument(resourceName, warrantyQueueWriteSize, synchronousIO, protocol);
            lock(Present)
            {
                Present[resourceName] = instrument;
            }
            return instrument;
        }

        public String ResourceName { get; }
        public Int32 WarrantyQueueWriteSize { get; }
        public Boolean SynchronousIO { get; }
        public Int32 Protocol { get; }

        /// <summary>
        /// Each write the instrument took, in order.
        /// </summary>
        public IReadOnlyList<Byte[]> Writes
        {
            get { lock(_writes) return _writes.ToArray(); }
        }

        public event EventHandler ServiceRequest;

        public void RaiseServiceRequest()
        {
            ServiceRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes the instrument absent again.
        /// </summary>
        public void Dispose()
        {
            lock(Present)
            {
                if(Find(ResourceName) == this)
                    Present.Remove(ResourceName);
            }
        }

        internal void Take(Byte[] data)
        {
            lock(_writes) _writes.Add(data);
        }

        internal static Instrument Find(String resourceName)
        {
            lock(Present) return Present.TryGetValue(resourceName, out var instrument) ? instrument : null;
        }

        /// <summary>
        /// The present instrument, or the failure of a missing one.
        /// </summary>
        internal static Instrument Get(String resourceName)
        {
            return Find(resourceName) ?? throw new IOException("Resource not found: no instrument is present at " + resourceName + ".");
        }

        internal static String[] Names()
        {
            lock(Present) return Present.Keys.ToArray();
        }
    }
}
