// Stand-in for a resource session of the NI-VISA .NET driver: keeps the resource's attributes,
// writes to its TCP/IP socket or in-memory instrument, clears it, locks it and passes on the
// instrument's service requests.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace NationalInstruments.Visa
{
    public sealed class Session : IDisposable
    {
        private static readonly Dictionary<String, Session> Locks = new Dictionary<String, Session>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<String, Object> _attributes;
        private readonly Instrument _instrument;
        private readonly Socket _socket;

        internal Session(String resourceName, Dictionary<String, Object> attributes, Instrument instrument, Socket socket)
        {
            ResourceName = resourceName;
            _attributes = attributes;
            _instrument = instrument;
            _socket = socket;
            _attributes["WarrantyQueueWriteSize"] = instrument?.WarrantyQueueWriteSize ?? 0;
            _attributes["SynchronousIOMode"] = instrument?.SynchronousIO ?? true;
            _attributes[nameof(ResourceAttribute.SuppressEndEnabled)] = false;
            if(instrument != null && (String)attributes["HardwareInterface"] == "USB")
                _attributes["Protocol"] = instrument.Protocol;
            if(instrument != null)
                instrument.ServiceRequest += OnInstrumentServiceRequest;
        }

        public String ResourceName { get; }

        public event EventHandler ServiceRequest;

        /// <summary>
        /// The attribute's value, or null where the resource has none.
        /// </summary>
        public Object GetAttribute(String name)
        {
            lock(_attributes) return _attributes.TryGetValue(name, out var value) ? value : null;
        }

        public void SetAttribute(String name, Object value)
        {
            if(_socket != null && name == nameof(ResourceAttribute.SocketSendTimeout))
                _socket.SendTimeout = Convert.ToInt32(value);
            if(_socket != null && name == nameof(ResourceAttribute.SocketNoDelayEnabled))
                _socket.NoDelay = Convert.ToBoolean(value);
            lock(_attributes) _attributes[name] = value;
        }

        /// <summary>
        /// Writes the first count bytes of buffer and returns how many were written.
        /// </summary>
        public Int32 Write(Byte[] buffer, Int32 count)
        {
            if(_socket != null)
                return _socket.Send(buffer, 0, count, SocketFlags.None);
            Byte[] data = new Byte[count];
            Array.Copy(buffer, data, count);
            Instrument.Get(ResourceName).Take(data);
            return count;
        }

        /// <summary>
        /// Discards what the device sent and was not read.
        /// </summary>
        public void Clear()
        {
            while(_socket != null && _socket.Available > 0)
                _socket.Receive(new Byte[_socket.Available]);
        }

        /// <summary>
        /// Takes the exclusive lock of the resource; fails while another session holds it.
        /// </summary>
        public void Lock()
        {
            lock(Locks)
            {
                if(Locks.TryGetValue(ResourceName, out var owner) && owner != this)
                    throw new InvalidOperationException("Resource locked by another session: " + ResourceName + ".");
                Locks[ResourceName] = this;
            }
        }

        public void Unlock()
        {
            lock(Locks)
            {
                if(Locks.TryGetValue(ResourceName, out var owner) && owner == this)
                    Locks.Remove(ResourceName);
            }
        }

        public void Dispose()
        {
            Unlock();
            if(_instrument != null)
                _instrument.ServiceRequest -= OnInstrumentServiceRequest;
            _socket?.Dispose();
        }

        private void OnInstrumentServiceRequest(Object sender, EventArgs e)
        {
            ServiceRequest?.Invoke(this, e);
        }
    }
}
