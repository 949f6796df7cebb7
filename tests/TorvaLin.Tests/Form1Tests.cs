using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TorvaLin.Tests
{
    public class Form1Tests
    {
        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        static int FreeUdpPort()
        {
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void ReceivesSendsAndFreesItsPortWhenClosed()
        {
            int rxPort = FreeUdpPort();
            Form1 form = new Form1();
            form.Show();
            Find<TextBox>(form, "TextBox_RxPort").Text = rxPort.ToString();
            Find<Button>(form, "Button_Rx").PerformClick();

            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                byte[] hello = Encoding.UTF8.GetBytes("受信テスト");
                peer.Send(hello, hello.Length, "127.0.0.1", rxPort);
                RichTextBox log = Find<RichTextBox>(form, "RichTextBox_Log");
                Stopwatch watch = Stopwatch.StartNew();
                while (!log.Text.Contains("受信テスト") && watch.ElapsedMilliseconds < 5000)
                    Application.DoEvents();
                Assert.Contains("受信テスト", log.Text);

                Find<TextBox>(form, "TextBox_TxHostName").Text = "127.0.0.1";
                Find<TextBox>(form, "TextBox_TxPort").Text = ((IPEndPoint)peer.Client.LocalEndPoint).Port.ToString();
                Find<TextBox>(form, "TextBox_TxMessage").Text = "送信テスト";
                Find<Button>(form, "Button_Tx").PerformClick();
                peer.Client.ReceiveTimeout = 5000;
                IPEndPoint remoteEP = null;
                Assert.Equal("送信テスト", Encoding.UTF8.GetString(peer.Receive(ref remoteEP)));
            }

            form.Close();
            // Mono binds with ReuseAddress on, which would hide a port left bound.
            using (Socket again = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                again.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                again.Bind(new IPEndPoint(IPAddress.Any, rxPort));
            }
        }

        [Fact]
        public void ReceivingStartsAfterABadPortAndAfterASend()
        {
            int rxPort = FreeUdpPort();
            Form1 form = new Form1();
            form.Show();
            Button rx = Find<Button>(form, "Button_Rx");
            Button tx = Find<Button>(form, "Button_Tx");
            Find<TextBox>(form, "TextBox_RxPort").Text = "ポート";
            Assert.Throws<FormatException>(() => rx.PerformClick());
            Assert.True(rx.Enabled);
            Find<TextBox>(form, "TextBox_TxPort").Text = "ポート";
            Assert.Throws<FormatException>(() => tx.PerformClick());
            Assert.True(tx.Enabled);

            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Find<TextBox>(form, "TextBox_TxHostName").Text = "127.0.0.1";
                Find<TextBox>(form, "TextBox_TxPort").Text = ((IPEndPoint)peer.Client.LocalEndPoint).Port.ToString();
                Find<TextBox>(form, "TextBox_TxMessage").Text = "先に送信";
                tx.PerformClick();
                peer.Client.ReceiveTimeout = 5000;
                IPEndPoint remoteEP = null;
                Assert.Equal("先に送信", Encoding.UTF8.GetString(peer.Receive(ref remoteEP)));

                Find<TextBox>(form, "TextBox_RxPort").Text = rxPort.ToString();
                rx.PerformClick();
                byte[] hello = Encoding.UTF8.GetBytes("後から受信");
                peer.Send(hello, hello.Length, "127.0.0.1", rxPort);
                RichTextBox log = Find<RichTextBox>(form, "RichTextBox_Log");
                Stopwatch watch = Stopwatch.StartNew();
                while (!log.Text.Contains("後から受信") && watch.ElapsedMilliseconds < 5000)
                    Application.DoEvents();
                Assert.Contains("後から受信", log.Text);
            }
            form.Close();
        }
    }
}
