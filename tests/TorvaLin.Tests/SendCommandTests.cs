/*
 * Checks the bytes each SendCommand method produces against one frame layout: ':' at index 0, the
 * command ID at 1–2, a two-character name at 3–4, "FF", the data length as four hex digits, the
 * data from index 11, then two more bytes. Helper.IsCRCMatched must accept each frame. TCP
 * commands are captured through Sent; the UDP ones return their frame directly and end with an
 * extra zero byte.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace TorvaLin.Tests
{
    [Collection("DebugUnit")]
    public class SendCommandTests
    {
        // What a command that writes to the stream puts on the wire.
        static byte[] Sent(Send send)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // connecting.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    NetworkStream ns = client.GetStream();
                    send(ref ns);
                    // Shutting down the client's send side ends the peer's stream, so CopyTo
                    // returns after the last byte instead of blocking.
                    client.Client.Shutdown(SocketShutdown.Send);
                    MemoryStream received = new MemoryStream();
                    peer.GetStream().CopyTo(received);
                    listener.Stop();
                    return received.ToArray();
                }
            }
        }

        /// <summary>
        /// For 8 data bytes with trailingZero, the header reads name + "FF0008" and the total
        /// length is 11 + 8 + 2 + 1 = 22.
        /// </summary>
        static void AssertFrame(byte[] frame, string name, byte[] data, bool trailingZero)
        {
            Assert.Equal((byte)':', frame[0]);
            Assert.Equal(name + "FF" + data.Length.ToString("X4"), Encoding.ASCII.GetString(frame, 3, 8));
            Assert.Equal(data, frame.Skip(11).Take(data.Length).ToArray());
            Assert.Equal(11 + data.Length + 2 + (trailingZero ? 1 : 0), frame.Length);
            if (trailingZero)
                Assert.Equal(0, frame[frame.Length - 1]);
            Assert.True(Helper.IsCRCMatched(ref frame), name + " does not check");
        }

        [Fact]
        public void EveryFrameHasTheLayoutAndChecks()
        {
            // A known ID lets the final loop check that every frame carries it; Participate is
            // left out because it fills in its own nonzero ID.
            GlobalVar.MachineInfo.commandID = new byte[] { 0x12, 0xA0 };
            byte[] none = new byte[0];

            byte[] join = Sent(SendCommand.Participate);
            AssertFrame(join, "25", Encoding.ASCII.GetBytes(Helper.getIPAddressV4()), false);
            Assert.False(join[1] == 0 && join[2] == 0);

            byte[] settings = Encoding.ASCII.GetBytes("unit_1,password1,6,2,192.168.0.20");
            byte[][] frames =
            {
                Sent(SendCommand.StartIOMonitor), Sent(SendCommand.StartIDMonitor), Sent(SendCommand.RequestWiFiSetting),
                Sent((ref NetworkStream ns) => SendCommand.UpdateWiFiSetting(ref ns, "unit_1", "password1", 6, 2, "192.168.0.20")),
                SendCommand.EndIOMonitor(), SendCommand.EndIDMonitor(), SendCommand.ReleaseForceOutData(),
                SendCommand.ForceOutData(64, new byte[] { 1, 2, 3, 4 }),
            };
            AssertFrame(frames[0], "22", none, false);
            AssertFrame(frames[1], "28", none, false);
            AssertFrame(frames[2], "20", none, false);
            AssertFrame(frames[3], "21", settings, false);
            AssertFrame(frames[4], "24", none, true);
            AssertFrame(frames[5], "2A", none, true);
            AssertFrame(frames[6], "27", none, true);
            // ForceOutData puts the address 64 first as the four ASCII hex digits "0040", then the
            // point bytes.
            AssertFrame(frames[7], "26", new byte[] { (byte)'0', (byte)'0', (byte)'4', (byte)'0', 1, 2, 3, 4 }, true);
            foreach (byte[] frame in frames)
                Assert.Equal(new byte[] { 0x12, 0xA0 }, frame.Skip(1).Take(2).ToArray());
        }
    }
}
