// Opens a GPIB, a TCP/IP and a USB session on stand-in instruments, writes to each and shows what
// the instrument received; see README.md.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using FlexBench.Device;
using FlexBench.Device.Visa;
using FlexBench.Primitives;
using NationalInstruments.Visa;

// Both instruments are disposed when the top-level program ends.
using var gpib = Instrument.Add("GPIB0::5::INSTR");
using var usb = Instrument.Add("USB0::0x0957::0x1755::MY5400::RAW");
// Port 0 lets the system pick a free loopback port, which the TCPIP resource string below reads
// back from LocalEndpoint.
var listener = new TcpListener(IPAddress.Loopback, 0);
listener.Start();
Task<String> tcpReceived = Task.Run(() =>
{
    using TcpClient client = listener.AcceptTcpClient();
    // ReadToEnd returns only once the connection is closed from the client side, so
    // tcpReceived.Result blocks until then.
    return new StreamReader(client.GetStream()).ReadToEnd();
});
Console.WriteLine("GPIB resources: " + String.Join(", ", VGPIBSession.GetResources()));

var gpibSession = new VGPIBSession();
gpibSession.OnServiceRequest += (sender, e) => Console.WriteLine("  service request from " + ((VGPIBSession)sender).GetParameter("Device.ResourceString"));
Run(gpibSession, "GPIB0::5::INSTR", () => gpib.RaiseServiceRequest(), "GPIB.PrimaryAddress", "GPIB.BoardNumber");
Console.WriteLine("  instrument received: " + Received(gpib));

Run(new VTCPSession(), "TCPIP0::127.0.0.1::" + ((IPEndPoint)listener.LocalEndpoint).Port + "::SOCKET", null, "TCPIP.Host", "TCPIP.Port", "TCPIP.SocketSendTimeoutMilliseconds");
Console.WriteLine("  instrument received: " + tcpReceived.Result.Replace("\n", " "));
listener.Stop();

Run(new VUSBSession(), usb.ResourceName, null, "Device.ManufacturerName", "Device.SerialNumber", "USB.InterfaceNumber");
Console.WriteLine("  instrument received: " + Received(usb));

using var refused = new VUSBSession();
// The resource string stays at its empty default, which VisaResource.Parse rejects with a
// FormatException. Open runs before LastException is read, since the concatenation is evaluated
// left to right.
Console.WriteLine("Empty resource string opens: " + refused.Open() + " (" + refused.LastException.Message + ")");

static void Run(MessageDeviceSession session, String resource, Action whileOpen, params String[] parameters)
{
    // The session is disposed on leaving the block, even if a step throws.
    using(session)
    {
        session.SettingsSession[EDeviceSetting.ResourceString] = resource;
        Console.WriteLine(resource + " opens: " + session.Open());
        foreach(String message in new[] { "*IDN?\n", "MEAS:VOLT?\n" })
            session.Write(Encoding.ASCII.GetBytes(message));
        foreach(String name in parameters)
            Console.WriteLine("  " + name + " = " + session.GetParameter(name));
        // Runs while the session is still open, before queued bytes are flushed and the device is
        // closed.
        whileOpen?.Invoke();
        session.Flush();
        session.Close();
    }
}

// Each recorded write is decoded as ASCII and joined, with newlines turned to spaces, so writes of
// "*IDN?\n" and "MEAS:VOLT?\n" print as "*IDN? MEAS:VOLT? ".
static String Received(Instrument instrument) => String.Concat(instrument.Writes.Select(Encoding.ASCII.GetString)).Replace("\n", " ");
