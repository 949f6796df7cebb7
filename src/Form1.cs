/*
 * A WinForms UDP test form. The receive button binds a client to the typed port and keeps one
 * asynchronous receive pending. Each datagram is decoded as UTF-8 and added to the top of the log
 * on the UI thread. The send button sends the message text as UTF-8 through the listening client,
 * or through a temporary client when none is listening. Closing the form closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TorvaLin
{
  public partial class Form1 : System.Windows.Forms.Form
  {
    /// <summary>
    /// Listening client, null until a port is bound. The send path reuses it, and SendCallback
    /// compares against it to decide which client to close.
    /// </summary>
    private UdpClient udpClient;

    public Form1()
    {
      InitializeComponent();
    }

    /// <summary>
    /// 受信
    /// </summary>
    private void Button_Rx_Click(object sender, EventArgs e)
    {
      //ボタンをクリックせずに2回、3回クリックすると、
      //エラーが吐くので、何回もボタンを押せることを回避する
      //http://code.msdn.microsoft.com/windowsdesktop/CSUdpSender-3fa14054/sourcecode?fileId=51754&pathId=1954120830

      if (udpClient == null)
      {
        // int.Parse throws on text that is not a number. Binding to IPAddress.Any receives on
        // every local interface. The button is disabled only once the port is bound, so a bad
        // port can be corrected and tried again.
        IPEndPoint localEP = new IPEndPoint(IPAddress.Any, int.Parse(TextBox_RxPort.Text));
        udpClient = new UdpClient(localEP);
        ((System.Windows.Forms.Button)sender).Enabled = false;

        // The client travels as AsyncState, and each callback starts the next receive, so exactly
        // one receive is pending at a time.
        udpClient.BeginReceive(ReceiveCallback, udpClient);
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread. The closed-client case, and any socket error other than 10054,
    /// return without a new receive, so reception stops there.
    /// </summary>
    private void ReceiveCallback(IAsyncResult ar)
    {
      UdpClient udpClient = (UdpClient)ar.AsyncState;
      IPEndPoint remoteEP = null;
      byte[] receivedBytes;
      try
      {
        receivedBytes = udpClient.EndReceive(ar, ref remoteEP);
      }
      catch (SocketException e)
      {
        Console.WriteLine("受信エラー({0}/{1})",
            e.Message, e.ErrorCode);
        //10054(送信先のポートが閉じていた)の後もソケットは使えるので、再びデータ受信開始
        if (e.ErrorCode == 10054)
          udpClient.BeginReceive(ReceiveCallback, udpClient);
        return;
      }
      catch (ObjectDisposedException e)
      {
        Console.WriteLine("Socketは閉じられています");
        return;
      }
      string showMsg = Encoding.UTF8.GetString(receivedBytes);

      string msg = string.Format("[{0} ({1})] > {2}",
          remoteEP.Address, remoteEP.Port, showMsg);
      RichTextBox_Log.BeginInvoke(new Action<string>(ShowReceiveString), msg);

      //再びデータ受信開始
      udpClient.BeginReceive(ReceiveCallback, udpClient);
    }

    private void ShowReceiveString(string str)
    {
      RichTextBox_Log.Text = str + "\r\n" + RichTextBox_Log.Text;
    }

    /// <summary>
    /// 送信
    /// </summary>
    private void Button_Tx_Click(object sender, EventArgs e)
    {
      //byte[]にエンコードする
      byte[] snd = Encoding.UTF8.GetBytes(TextBox_TxMessage.Text);
      //UdpClientがListenしているか確認する
      //Listenしていなければ送信だけのUdpClientを使い、後から受信を開始できるようにする
      UdpClient txClient = udpClient;
      // With no listener, a temporary unbound client sends instead; it differs from the field, so
      // SendCallback closes it.
      if (txClient == null)
        txClient = new UdpClient();

      txClient.BeginSend(snd, snd.Length, TextBox_TxHostName.Text,
          int.Parse(TextBox_TxPort.Text), SendCallback, txClient);

      //ボタンを押せなくすることにより、
      //2回以上のクリックによるエラーを回避する
      //（送信を始められた時だけ押せなくする）
      Button_Tx.Enabled = false;
    }

    /// <summary>
    /// Send errors are only logged. The finally block runs on every path through the try, including
    /// the early returns.
    /// </summary>
    private void SendCallback(IAsyncResult ar)
    {
      UdpClient udpClient = (UdpClient)ar.AsyncState;

      try
      {
        udpClient.EndSend(ar);
      }
      catch (SocketException e)
      {
        Console.WriteLine("送信エラー({0}/{1})",
            e.Message, e.ErrorCode);
        return;
      }
      catch (ObjectDisposedException e)
      {
        Console.WriteLine("Socketは閉じられています。");
        return;
      }
      finally
      {
        //送信だけのために作ったUdpClientは閉じる
        if (udpClient != this.udpClient)
          udpClient.Close();
      }
    }

    private void Form1_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
      //Listenソケットを閉じる
      if (udpClient != null)
        udpClient.Close();
      Console.WriteLine("フォームを閉じました。");
    }
  }
}
