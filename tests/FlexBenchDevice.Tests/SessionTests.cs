/*
 * Runs the FlexBench VISA device sessions for GPIB, TCP/IP and USB against the in-memory
 * NationalInstruments.Visa instruments. Each test either makes an Instrument present under a
 * resource name or listens on a loopback port, then opens a session through the helpers below and
 * checks the bytes the instrument recorded, the parameters read back, service-request passing,
 * locking and error reporting. The registry of present instruments is static and keyed by resource
 * name, so every test disposes what it adds. Disposing an instrument while a session is open is
 * how a test unplugs the device before adding it again. The last test checks ByteQueue on its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FlexBench.Device;
using FlexBench.Device.Visa;
using FlexBench.Primitives;
using NationalInstruments.Visa;
using Xunit;

// The stand-in instruments are present for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlexBench.Device.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// Builds a session with only its resource setting and does not open it, for tests that
        /// attach handlers or settings first or expect Open to fail.
        /// </summary>
        private static T Session<T>(String resource) where T : MessageDeviceSession, new()
        {
            var session = new T();
            session.SettingsSession[EDeviceSetting.ResourceString] = resource;
            return session;
        }

        /// <summary>
        /// Passes LastException as the assertion message, so a failed Open shows why.
        /// </summary>
        private static T Opened<T>(String resource) where T : MessageDeviceSession, new()
        {
            T session = Session<T>(resource);
            Assert.True(session.Open(), session.LastException?.ToString());
            return session;
        }

        /// <summary>
        /// The cast wraps past 255, so Data(300) is 0 to 255 followed by 0 to 43. Because the bytes
        /// run in order, a dropped or reordered block shows up in a comparison, and Data(k) is a
        /// prefix of Data(n) for k below n.
        /// </summary>
        private static Byte[] Data(Int32 count) => Enumerable.Range(0, count).Select(i => (Byte)i).ToArray();

        /// <summary>
        /// Joins the writes in order, so the comparison ignores how the session cut the data into
        /// blocks.
        /// </summary>
        private static Byte[] Received(Instrument instrument) => instrument.Writes.SelectMany(write => write).ToArray();

        /// <summary>
        /// Port 0 lets the system pick a free port. ResourceManager.Open splits the resulting name
        /// into its Host and Port fields and connects a real socket.
        /// </summary>
        private static TcpListener Listen(out String resource)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            resource = "TCPIP0::127.0.0.1::" + ((IPEndPoint)listener.LocalEndpoint).Port + "::SOCKET";
            return listener;
        }

        [Fact]
        public void GpibSessionWritesReadsParametersAndPassesServiceRequestsUntilClosed()
        {
            using var instrument = Instrument.Add("GPIB0::7::INSTR");
            // Instrument.Get looks up the whole string passed to ResourceManager.Open. The session
            // must therefore cut off the :bench::key::500 suffix before opening, which
            // Device.ResourceString below confirms.
            using var session = Session<VGPIBSession>("GPIB0::7::INSTR:bench::key::500");
            Int32 requests = 0;
            session.OnServiceRequest += (sender, e) => requests++;
            Assert.False(session.Write(Data(4)));
            Assert.True(session.Open(), session.LastException?.ToString());

            Assert.True(session.Write(Data(10)));
            Assert.Equal(Data(10), Received(instrument));
            // The driver keeps address fields as strings. Boxed 7 equals only an Int32 7, so the
            // session must convert "7".
            Assert.Equal(7, session.GetParameter("GPIB.PrimaryAddress"));
            Assert.Equal("GPIB0::7::INSTR", session.GetParameter("Device.ResourceString"));
            instrument.RaiseServiceRequest();
            Assert.Equal(1, requests);

            // After Close, a request from the instrument no longer reaches OnServiceRequest, so
            // closing must detach the driver session's handler.
            session.Close();
            instrument.RaiseServiceRequest();
            Assert.Equal(1, requests);
            Assert.False(session.IsOpen);
            Assert.False(session.Write(Data(4)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task TcpSessionSendsEveryByteToTheInstrument(Boolean synchronous)
        {
            TcpListener listener = Listen(out String resource);
            // Under a TCP/IP name the instrument only supplies the write capabilities that Session
            // reads when it is built; the bytes themselves go over the socket.
            using var capabilities = Instrument.Add(resource, 0, synchronous);
            // CopyTo returns only at end of stream, so this task finishes only after session.Close
            // shuts the connection. Close therefore runs inside the using block, before the await.
            Task<Byte[]> received = Task.Run(() =>
            {
                using TcpClient client = listener.AcceptTcpClient();
                var stream = new MemoryStream();
                client.GetStream().CopyTo(stream);
                return stream.ToArray();
            });
            using (var session = Opened<VTCPSession>(resource + ":bench::key::500"))
            {
                Assert.Equal("bench", session.GetParameter("TCPIP.LockUsername"));
                Assert.Equal(100, session.GetParameter("TCPIP.SocketSendTimeoutMilliseconds"));
                Assert.True(session.Write(Data(10000)));
                session.Close();
            }
            Assert.Equal(Data(10000), await received);
            listener.Stop();
        }

        [Fact]
        public void UsbSessionWritesAndReadsParameters()
        {
            // The fields map in order to ManufacturerId, ModelCode, SerialNumber "MY01" and
            // InterfaceNumber "2"; the test expects INTFC to return that last field as the number
            // 2.
            const String resource = "USB0::0x0957::0x1755::MY01::2::RAW";
            using var instrument = Instrument.Add(resource, protocol: 1);
            using var session = Opened<VUSBSession>(resource);

            Assert.True(session.Write(Data(300)));
            Assert.Equal(Data(300), Received(instrument));
            Assert.Equal("MY01", session.GetParameter("Device.SerialNumber"));
            Assert.Equal(2, session.GetParameter("INTFC"));
            // Session sets Protocol only for USB resources, taking it from the instrument, which
            // was added here with protocol 1.
            Assert.Equal(1, session.GetParameter("USB.Protocol"));
            Assert.Equal(4096, session.GetParameter("USB.ControlTransfer.BufferSize"));
            Assert.Equal(TimeSpan.FromSeconds(2), session.GetParameter("RequestTimeout"));
            // An unknown parameter name gives null rather than an exception.
            Assert.Null(session.GetParameter("USB.Unknown"));
        }

        [Theory]
        [InlineData("GPIB", 16, false, 16)]
        [InlineData("GPIB", 16, true, 5000)]
        [InlineData("GPIB", 0, true, 5000)]
        [InlineData("GPIB", 0, false, 64)]
        [InlineData("USB", 512, false, 512)]
        [InlineData("USB", 512, true, 5000)]
        [InlineData("USB", 0, true, 5000)]
        [InlineData("USB", 0, false, 4096)]
        public void WriteDeviceSendsBlocksOfTheSizeTheDeviceCapabilitiesGive(String bus, Int32 warranty, Boolean synchronous, Int32 block)
        {
            String resource = bus == "GPIB" ? "GPIB0::9::INSTR" : "USB0::0x1::0x2::SN::RAW";
            using var instrument = Instrument.Add(resource, warranty, synchronous);
            using MessageDeviceSession session = bus == "GPIB" ? Opened<VGPIBSession>(resource) : Opened<VUSBSession>(resource);

            Assert.True(session.Write(Data(5000)));
            Assert.Equal(Data(5000), Received(instrument));
            // Every write but the last must be exactly one block; the last holds the remainder,
            // from 1 up to a full block.
            Assert.All(instrument.Writes.SkipLast(1), write => Assert.Equal(block, write.Length));
            Assert.InRange(instrument.Writes.Last().Length, 1, block);
        }

        [Fact]
        public void UsbSessionWaitsThePacketIntervalAfterEachBulkWrite()
        {
            using var instrument = Instrument.Add("USB0::0x1::0x3::SN::RAW", 0, false);
            using var session = Session<VUSBSession>(instrument.ResourceName);
            session.SettingsSession[EDeviceSetting.PacketInterval] = TimeSpan.FromMilliseconds(40);
            Assert.True(session.Open());

            var watch = Stopwatch.StartNew();
            // With zero warranty and asynchronous I/O the USB block is 4096, so 12288 bytes make
            // three writes. Each is followed by a 40 ms wait, which totals 120 ms; the bound is
            // set a little lower, at 115.
            Assert.True(session.Write(Data(3 * 4096)));
            Assert.Equal(3, instrument.Writes.Count);
            Assert.True(watch.ElapsedMilliseconds >= 115, watch.ElapsedMilliseconds + " ms");
        }

        [Theory]
        [InlineData(false, 100)]
        [InlineData(true, 0)]
        public void UsbCloseSendsWhatIsStillQueuedUnlessFlushed(Boolean flush, Int32 sentOnClose)
        {
            const String resource = "USB0::0x1::0x4::SN::RAW";
            // Not under using, because it is disposed on purpose to unplug the device.
            var unplugged = Instrument.Add(resource);
            using var session = Opened<VUSBSession>(resource);
            unplugged.Dispose();
            // Session.Write fetches the instrument by name on every write, so the absent device
            // makes it throw IOException. The session is expected to keep the 100 bytes queued.
            Assert.False(session.Write(Data(100)));
            Assert.IsType<IOException>(session.LastException);
            if(flush)
                session.Flush();

            // The new instrument has the same name, so writes reach it. Close must then deliver
            // the queued 100 bytes unless Flush has discarded them.
            using var instrument = Instrument.Add(resource);
            session.Close();
            Assert.Equal(Data(sentOnClose), Received(instrument));
        }

        [Theory]
        [InlineData("GPIB0::11::INSTR")]
        [InlineData("USB0::0x1::0x7::SN::RAW")]
        public async Task FailedWriteOnOneThreadLeavesTheSessionFreeForOthers(String resource)
        {
            var unplugged = Instrument.Add(resource);
            using MessageDeviceSession session = resource.StartsWith("GPIB") ? Opened<VGPIBSession>(resource) : Opened<VUSBSession>(resource);
            unplugged.Dispose();
            Boolean written = true;
            // The write fails on a separate thread. The follow-up Flush and Write then run on a
            // pool thread and must finish within 5 s, so a lock left held shows as a timeout
            // rather than a hang.
            var writer = new Thread(() => written = session.Write(Data(100)));
            writer.Start();
            writer.Join();
            Assert.False(written);

            using var instrument = Instrument.Add(resource);
            Assert.True(await Task.Run(() =>
            {
                session.Flush();
                return session.Write(Data(10));
            }).WaitAsync(TimeSpan.FromSeconds(5)));
            // Only the 10 new bytes arrive, because Flush dropped the 100 that failed.
            Assert.Equal(Data(10), Received(instrument));
        }

        [Theory]
        [InlineData("USB0::0x1::0x5::SN::RAW", false)]
        [InlineData("USB0::0x1::0x5::SN::0::RAW", true)]
        [InlineData("USB0::0x1::0x5::SN::1::RAW", false)]
        public async Task UsbAccessModeLocksTheDeviceUnlessItsInterfaceIsTheDeviceProtocol(String resource, Boolean shared)
        {
            using var instrument = Instrument.Add(resource);
            var first = Opened<VUSBSession>(resource);
            using var second = Session<VUSBSession>(resource);

            Assert.Equal(shared, second.Open());
            var closing = new Thread(second.Close);
            closing.Start();
            closing.Join();
            // Closing the second session on another thread and then disposing the first must
            // release the lock, so that Open succeeds from a pool thread.
            first.Dispose();
            Assert.True(await Task.Run(second.Open).WaitAsync(TimeSpan.FromSeconds(5)), second.LastException?.ToString());
        }

        [Theory]
        [InlineData("", typeof(FormatException))]
        [InlineData("GPIB0::29::INSTR", typeof(IOException))]
        public void GpibOpenRefusesABadResourceAndReportsWhy(String resource, Type reason)
        {
            using var session = Session<VGPIBSession>(resource);
            Exception reported = null;
            session.OnError += (sender, e) => reported = e;

            Assert.False(session.Open());
            Assert.False(session.IsOpen);
            Assert.IsType(reason, session.LastException);
            // OnError receives the same exception object that LastException holds.
            Assert.Same(session.LastException, reported);
        }

        [Fact]
        public void TcpOpenRefusedByTheHostFails()
        {
            // Stopping the listener at once frees the port, so Connect is refused and
            // ResourceManager.Open rethrows the SocketException.
            Listen(out String resource).Stop();
            using var session = Session<VTCPSession>(resource);

            Assert.False(session.Open());
            Assert.IsType<SocketException>(session.LastException);
        }

        [Fact]
        public void GetResourcesListsThePresentResourcesOfEachBusOrNull()
        {
            // With nothing present these calls give null, not an empty array. This holds only if
            // every earlier test has disposed its instruments.
            Assert.Null(VGPIBSession.GetResources());
            Assert.Null(VTCPSession.GetResources());
            Assert.Null(VUSBSession.GetResources());
            String[] gpib = { "GPIB0::3::INSTR", "GPIB1::4::INSTR" },
                     tcp = { "TCPIP0::127.0.0.1::5025::SOCKET", "TCPIP0::localhost::5026::SOCKET" },
                     usb = { "USB0::0x1::0x2::A::RAW", "USB0::0x1::0x2::B::RAW" };
            var present = gpib.Concat(tcp).Concat(usb).Select(name => Instrument.Add(name)).ToList();

            // Each bus lists only its own names, in the ordinal order of ResourceManager.Find.
            Assert.Equal(gpib, VGPIBSession.GetResources());
            Assert.Equal(tcp, VTCPSession.GetResources());
            Assert.Equal(usb, VUSBSession.GetResources());
            present.ForEach(instrument => instrument.Dispose());
        }

        [Fact]
        public async Task ParameterReadsWithoutDeviceLeaveWritesFromOtherThreadsFree()
        {
            TcpListener listener = Listen(out String resource);
            using var tcp = Session<VTCPSession>(resource);
            // On a session that is not open, reading this TCP parameter throws
            // NullReferenceException, while the USB read below gives null. The writes that follow
            // must still finish within 5 s from another thread.
            Assert.Throws<NullReferenceException>(() => tcp.GetParameter("TCPIP.SocketSendTimeoutMilliseconds"));
            Assert.True(tcp.Open());
            // The connection waits in the listener's backlog without being accepted, which is
            // enough for 10 bytes to be sent.
            Assert.True(await Task.Run(() => tcp.Write(Data(10))).WaitAsync(TimeSpan.FromSeconds(5)));
            listener.Stop();

            using var instrument = Instrument.Add("USB0::0x1::0x6::SN::RAW");
            using var usb = Session<VUSBSession>(instrument.ResourceName);
            Assert.Null(usb.GetParameter("USB.ControlTransfer.BufferSize"));
            Assert.True(usb.Open());
            Assert.True(await Task.Run(() => usb.Write(Data(10))).WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void ByteQueueHandsOutEachByteOnceUntilRemoved()
        {
            var queue = new ByteQueue();
            queue.AddFast(new Byte[] { 1, 2, 3, 4, 5 });

            // GetFast gives out bytes not yet handed out, without removing them. Here 2 bytes are
            // asked for and 1, 2 are given, then the remaining 3, then nothing.
            Assert.Equal(new Byte[] { 1, 2 }, queue.GetFast(2, true));
            Assert.Equal(new Byte[] { 3, 4, 5 }, queue.GetFast(10, true));
            Assert.Empty(queue.GetFast(1, true));
            // RemoveFast drops bytes from the front and returns how many it removed, at most the
            // number present. The bytes still queued are then handed out again from the start: 2
            // to 5 after removing 1, and 4 removed when 10 are asked for.
            Assert.Equal(1, queue.RemoveFast(1));
            Assert.Equal(new Byte[] { 2, 3, 4, 5 }, queue.GetFast(10, true));
            Assert.Equal(4, queue.RemoveFast(10));
            Assert.Equal(0, queue.Count);
        }
    }
}
