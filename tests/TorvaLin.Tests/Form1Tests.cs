/*
 * Drives Form1 the way a user would: it finds controls by name, types into text boxes and clicks
 * buttons. A UDP peer on loopback sends and receives the test messages. The tests check receiving
 * into the log, sending from the form, that the receive port is freed on close, and that receiving
 * can still start after a bad port or after a send.
 */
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
            // Passing true searches nested containers too. If no control has that name, the [0]
            // index throws IndexOutOfRangeException.
            return (T)form.Controls.Find(name, true)[0];
        }

        static int FreeUdpPort()
        {
            // Binding port 0 lets the OS pick a free port. The probe is closed before the port is
            // returned, so the form can bind it.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        // The peer sends text to the form's receive port; it shows in the log.
        static void AssertReceives(Form form, UdpClient peer, int rxPort, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            peer.Send(bytes, bytes.Length, "127.0.0.1", rxPort);
            RichTextBox log = Find<RichTextBox>(form, "RichTextBox_Log");
            Stopwatch watch = Stopwatch.StartNew();
            // DoEvents pumps the form's message queue so pending UI work can run while this thread
            // waits. The wait gives up after 5 s.
            while (!log.Text.Contains(text) && watch.ElapsedMilliseconds < 5000)
                Application.DoEvents();
            Assert.Contains(text, log.Text);
        }

        // The form's send button sends text to the peer.
        static void AssertSends(Form form, UdpClient peer, string text)
        {
            Find<TextBox>(form, "TextBox_TxHostName").Text = "127.0.0.1";
            Find<TextBox>(form, "TextBox_TxPort").Text = ((IPEndPoint)peer.Client.LocalEndPoint).Port.ToString();
            Find<TextBox>(form, "TextBox_TxMessage").Text = text;
            Find<Button>(form, "Button_Tx").PerformClick();
            // With a timeout, a missing datagram makes Receive throw instead of hanging the test.
            peer.Client.ReceiveTimeout = 5000;
            IPEndPoint remoteEP = null;
            Assert.Equal(text, Encoding.UTF8.GetString(peer.Receive(ref remoteEP)));
        }

        [Fact]
        public void ReceivesSendsAndFreesItsPortWhenClosed()
        {
            int rxPort = FreeUdpPort();
            Form1 form = new Form1();
            form.Show();
            Find<TextBox>(form, "TextBox_RxPort").Text = rxPort.ToString();
            // Clicking Rx with a valid port starts receiving on it, which the AssertReceives call
            // below depends on.
            Find<Button>(form, "Button_Rx").PerformClick();

            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                AssertReceives(form, peer, rxPort, "受信テスト");
                AssertSends(form, peer, "送信テスト");
            }

            form.Close();
            // Mono binds with ReuseAddress on, which would hide a port left bound.
            using (Socket again = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                again.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                // If the form still held rxPort after Close, this Bind would throw and fail the
                // test.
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
            Find<TextBox>(form, "TextBox_RxPort").Text = "ポート";
            // A non-numeric port must surface as FormatException from the click and leave Rx
            // enabled, so the user can try again.
            Assert.Throws<FormatException>(() => rx.PerformClick());
            Assert.True(rx.Enabled);

            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // A send comes first, and starting to receive afterwards must still work.
                AssertSends(form, peer, "先に送信");
                Find<TextBox>(form, "TextBox_RxPort").Text = rxPort.ToString();
                rx.PerformClick();
                AssertReceives(form, peer, rxPort, "後から受信");
            }
            form.Close();
        }
    }
}
