using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TorvaLin.Tests
{
    /// <summary>
    /// The network jobs against the stand-in, through Helper and SendCommand as the windows call them.
    /// </summary>
    [Collection("DebugUnit")]
    public class NetworkJobTests : IDisposable
    {
        readonly DebugUnitStandIn unit_ = new DebugUnitStandIn(new[] { 0, 5, 511 }, new[] { 5 });
        // The client's receive socket, bound to 10011 as Control_IOMonitor and Control_IDMonitor bind it.
        readonly UdpClient udpClient_ = new UdpClient(new IPEndPoint(IPAddress.Loopback, 10011));

        public NetworkJobTests()
        {
            udpClient_.Client.ReceiveTimeout = 5000;
            unit_.Start();
        }

        public void Dispose()
        {
            udpClient_.Close();
            unit_.Stop();
        }

        // One TCP exchange on port 8000: connect, send, read into rcvBytes_8000, close; the reply checks.
        static byte[] Exchange(Send send)
        {
            TcpClient tcpClient = null;
            NetworkStream networkStream = null;
            Assert.True(Helper.ConnectToDebugUnitOrFalse(ref tcpClient, ref networkStream, "127.0.0.1"));
            send(ref networkStream);
            byte[] rcvBytes_8000 = new byte[256];
            Helper.ReceiveResponseInTCP(ref networkStream, ref rcvBytes_8000);
            Helper.CloseSocketInTCP(ref tcpClient, ref networkStream);
            Assert.True(Helper.IsCRCMatched(ref rcvBytes_8000));
            Assert.Equal(0, Helper.IsResponsePositive(ref rcvBytes_8000));
            return rcvBytes_8000;
        }

        // Joins as MainWindow does: the reply's ID becomes the command ID; the role is at index 11.
        static byte[] Join()
        {
            byte[] receivedBytes = Exchange(SendCommand.Participate);
            GlobalVar.MachineInfo.commandID[0] = receivedBytes[1];
            GlobalVar.MachineInfo.commandID[1] = receivedBytes[2];
            // Participate seeds its ID with the tick count: joins a moment apart draw different IDs.
            Thread.Sleep(20);
            return receivedBytes;
        }

        // Joins as the parent, then one exchange whose reply carries the parent's ID.
        static byte[] ExchangeAsParent(Send send)
        {
            Assert.Equal('0', (char)Join()[11]);
            byte[] reply = Exchange(send);
            Assert.True(Helper.IsCommandIDMatched(ref reply));
            return reply;
        }

        void SendToUnit(byte[] frame)
        {
            udpClient_.Send(frame, frame.Length, "127.0.0.1", 10020);
        }

        // The next UDP packet with that command name; it checks.
        byte[] ReceivePacket(string name)
        {
            for (int i = 0; i < 5; i++)
            {
                IPEndPoint remoteEP = null;
                byte[] rcvBytes = udpClient_.Receive(ref remoteEP);
                if (Encoding.ASCII.GetString(rcvBytes, 3, 2) != name)
                    continue;
                Assert.True(Helper.IsCRCMatched(ref rcvBytes));
                return rcvBytes;
            }
            throw new Exception("no " + name + " packet");
        }

        [Fact]
        public void JoinsGiveParentChildAndCapacityOver()
        {
            byte[] parent = Join();
            Assert.Equal('0', (char)parent[11]);
            Assert.Equal(parent.Skip(1).Take(2).ToArray(), GlobalVar.MachineInfo.commandID);
            Assert.NotEqual(new byte[2], GlobalVar.MachineInfo.commandID);
            Assert.Equal('1', (char)Join()[11]);
            char third = (char)Join()[11];
            Assert.NotEqual('0', third);
            Assert.NotEqual('1', third);
        }

        [Fact]
        public void IOMonitorShowsTheForcedPointsAndEnds()
        {
            // As Control_IOMonitor starts: an end request by UDP first, then 22 by TCP.
            SendToUnit(SendCommand.EndIOMonitor());
            ExchangeAsParent(SendCommand.StartIOMonitor);
            // Points 64 and 87: base address 64, bit 0 of byte 0 and bit 7 of byte 2.
            SendToUnit(SendCommand.ForceOutData(64, new byte[] { 0x01, 0x00, 0x80, 0x00 }));
            byte[] packet = ReceivePacket("23");
            for (int i = 0; i < 3 && packet.Skip(11).Take(64).All(b => b == 0); i++)
                packet = ReceivePacket("23");
            int[] on = Enumerable.Range(0, 512).Where(point => (packet[11 + point / 8] & (1 << (point % 8))) != 0).ToArray();
            Assert.Equal(new[] { 64, 87 }, on);

            SendToUnit(SendCommand.EndIOMonitor());
            ReceivePacket("24");
        }

        [Fact]
        public void IDMonitorShowsTheUnitsIDsAndEnds()
        {
            SendToUnit(SendCommand.EndIDMonitor());
            ExchangeAsParent(SendCommand.StartIDMonitor);
            byte[] packet = ReceivePacket("29");
            Assert.Equal("0100", Encoding.ASCII.GetString(packet, 7, 4));
            // The low 4 bits of each byte are 4 IDs, bit 0 first: 128 bytes registered, then 128 disconnected.
            Func<int, int[]> ids = start => Enumerable.Range(0, 512).Where(id => (packet[start + id / 4] & (1 << (id % 4))) != 0).ToArray();
            Assert.Equal(new[] { 0, 5, 511 }, ids(11));
            Assert.Equal(new[] { 5 }, ids(11 + 128));

            SendToUnit(SendCommand.EndIDMonitor());
            ReceivePacket("2A");
        }

        [Fact]
        public void WiFiSettingsAreReadAndWritten()
        {
            DebugUnit debugUnit = new DebugUnit();
            debugUnit.SetWiFiInfo(ExchangeAsParent(SendCommand.RequestWiFiSetting));
            Assert.Equal("debugunit", debugUnit.SSID);
            Assert.Equal(DebugUnit.SecurityType.WPA2_PSK, debugUnit.Security);

            Exchange((ref NetworkStream ns) => SendCommand.UpdateWiFiSetting(ref ns, "unit_2", "password22", 11, 3, "10.1.2.3"));
            debugUnit.SetWiFiInfo(Exchange(SendCommand.RequestWiFiSetting));
            Assert.Equal("unit_2", debugUnit.SSID);
            Assert.Equal("password22", debugUnit.Password);
            Assert.Equal(DebugUnit.ChannelType.CH11, debugUnit.Channel);
            Assert.Equal(DebugUnit.SecurityType.WPA_WPA2_PSK, debugUnit.Security);
            Assert.Equal(new[] { "10", "1", "2", "3" }, debugUnit.IPAddress);
        }

        [Fact]
        public void AChildsIOMonitorStartFailsTheIDCheck()
        {
            Assert.Equal('0', (char)Join()[11]);
            Assert.Equal('1', (char)Join()[11]);
            byte[] rcvBytes_8000 = Exchange(SendCommand.StartIOMonitor);
            Assert.False(Helper.IsCommandIDMatched(ref rcvBytes_8000));
        }
    }
}
