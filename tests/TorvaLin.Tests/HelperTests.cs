using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TorvaLin.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another. That matters here because the
    /// tests set the static MachineInfo.commandID.
    /// </summary>
    [Collection("DebugUnit")]
    public class HelperTests
    {
        [Fact]
        public void ChecksPassAGoodReplyAndFailASpoiledOne()
        {
            // IsCommandIDMatched reads this static, so it has to be set before the checks below.
            GlobalVar.MachineInfo.commandID = new byte[] { 0x31, 0x07 };
            byte[] good = Frames.Buffered(Frames.Reply(new byte[] { 0x31, 0x07 }, "22", "00", ""));
            Assert.True(Helper.IsCRCMatched(ref good));
            Assert.Equal(0, Helper.IsResponsePositive(ref good));
            Assert.True(Helper.IsCommandIDMatched(ref good));

            byte[] spoiled = Frames.Buffered(Frames.Reply(new byte[] { 0x31, 0x07 }, "20", "00", "unit_1,password1,6,2,192.168.0.20"));
            // Index 14 lies inside the data, which starts at index 11, so flipping one bit there
            // must break the CRC.
            spoiled[14] ^= 0x01;
            Assert.False(Helper.IsCRCMatched(ref spoiled));
            byte[] negative = Frames.Buffered(Frames.Reply(new byte[] { 0x31, 0x07 }, "22", "01", ""));
            // "01" parses as 1, which is not 0.
            Assert.NotEqual(0, Helper.IsResponsePositive(ref negative));
            byte[] other = Frames.Buffered(Frames.Reply(new byte[] { 0x31, 0x08 }, "22", "00", ""));
            Assert.False(Helper.IsCommandIDMatched(ref other));
        }

        [Fact]
        public void ConnectFailsWhereNothingListens()
        {
            TcpClient client = null;
            NetworkStream ns = null;
            // This expects nothing to listen on loopback port 8000 while the test runs.
            Assert.False(Helper.ConnectToDebugUnitOrFalse(ref client, ref ns, "127.0.0.1"));
        }

        // Runs ReceiveResponseInTCP against a peer that does what unit does.
        static byte[] Receive(System.Action<NetworkStream> unit)
        {
            // Port 0 lets the OS pick a free port, which is read back at 906.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The peer runs on another task so this thread can make the blocking receive.
            Task peer = Task.Run(() =>
            {
                using (TcpClient accepted = listener.AcceptTcpClient())
                    unit(accepted.GetStream());
            });
            TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            NetworkStream ns = client.GetStream();
            byte[] rcvBytes = new byte[256];
            Helper.ReceiveResponseInTCP(ref ns, ref rcvBytes);
            // The client closes first. In the split-reply case the peer waits in ReadByte until
            // then, so peer.Wait would block otherwise.
            Helper.CloseSocketInTCP(ref client, ref ns);
            peer.Wait();
            listener.Stop();
            return rcvBytes;
        }

        [Fact]
        public void AReplyInTwoPartsIsReadWholeAndAClosedUnitGivesNoReply()
        {
            byte[] reply = Frames.Reply(new byte[] { 0x31, 0x07 }, "25", "00", "0");
            byte[] whole = Receive(ns =>
            {
                // Nine bytes stop short of the 11 needed to read the length, so FrameLength
                // returns int.MaxValue and the loop reads again after the pause.
                ns.Write(reply, 0, 9);
                Thread.Sleep(200);
                ns.Write(reply, 9, reply.Length - 9);
                ns.ReadByte();   // stays open until the client closes: the frame's own length ends the read
            });
            // Comparing the whole 256-byte buffer also shows that nothing past the frame was
            // written.
            Assert.Equal(Frames.Buffered(reply), whole);

            byte[] nothing = Receive(ns => { });
            // The peer closes at once, so Read returns 0 and the buffer stays all zero. NUL bytes
            // at indices 5–6 are not hex, so IsResponsePositive gives -1.
            Assert.NotEqual(0, Helper.IsResponsePositive(ref nothing));
        }
    }
}
