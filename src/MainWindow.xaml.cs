/*
 * Startup window that assigns this machine its role. Connect finds the unit at the default
 * gateway, sends a participation request over TCP, reads up to 256 reply bytes, and closes the
 * connection. If the reply passes the CRC and response checks, the role is stored in the shared
 * MachineInfo, buttons are enabled for that role, and two reply bytes become the command ID. The
 * monitor and config buttons open the monitor window in the matching mode and close this one.
 * Other buttons open test and about windows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;

namespace TorvaLin
{
  /// <summary>
  /// MainWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class MainWindow : Window
  {
    #region コンストラクタ

    public MainWindow()
    {
      InitializeComponent();

      InitializeWindow();
    }

    private void InitializeWindow()
    {
      // These stay disabled until DetermineWhoAmI grants a role.
      Button_IOMonitor.IsEnabled = false;
      Button_IDMonitor.IsEnabled = false;
      Button_Config.IsEnabled = false;

      Label_Title.Content = "ユニラインモニタ Ver." + Helper.GetVersion();
    }

    #endregion

    #region イベント
    private void Button_Connect_Click(object sender, RoutedEventArgs e)
    {
      TcpClient client = null;
      NetworkStream stream = null;

      //デバッグユニットのIPアドレスを解決
      string destinationIP = Helper.GetDefaultGatewayIPAddress();
      // An empty string is how a missing gateway is signalled here; the user is told to join the
      // unit's Wi-Fi first.
      if (destinationIP == "")
      {
        Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");
        MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。\r\nデバッグユニットに接続してください。",
                        "IPアドレスの取得エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      //まず、デバッグユニットに接続する
      //もらうもの＝参加申込
      if (!Helper.ConnectToDebugUnitOrFalse(ref client, ref stream, destinationIP))
        return;
      //そして参加申込して
      SendCommand.Participate(ref stream);
      //参加申込の応答を受け取る
      byte[] receivedBytes = new Byte[256];
      // The reply goes into the fixed 256-byte buffer. The socket is closed before the checks, so
      // a failed check needs a fresh Connect click.
      Helper.ReceiveResponseInTCP(ref stream, ref receivedBytes);
      //一区切りつけるために、TCP通信のソケットを閉じる
      Helper.CloseSocketInTCP(ref client, ref stream);

      //受け取った応答データが壊れていないかをチェック。
      //壊れてたら、どうしようもないので。
      if (!Helper.IsCRCMatched(ref receivedBytes)) return;
      //参加申込に失敗していないかどうか。
      if (Helper.IsResponsePositive(ref receivedBytes) != 0) return;

      //自分が親なのか、子なのか、それとも接続台数オーバーなのかを確認する
      DetermineWhoAmI(ref receivedBytes);

      //コマンドIDを更新していなかった場合、決定しなおす
      DetermineCommandID(ref receivedBytes);
    }

    /// <summary>
    /// Byte index 11 is compared with the characters '0' and '1', codes 48 and 49, not with the
    /// numbers 0 and 1. A parent gets both monitors and config. A child gets both monitors only.
    /// Any other value means capacity over, and Connect stays enabled.
    /// </summary>
    private void DetermineWhoAmI(ref byte[] resBytes)
    {
      //【親が接続したとき（受信データの12Byte目が0であるとき）】
      if (resBytes[11] == '0')
      {
        GlobalVar.MachineInfo.roleID = GlobalVar.MachineInfo.RoleID.PARENT;

        MessageBox.Show("あなたは親です。", "操作権限の割り当て", MessageBoxButton.OK, MessageBoxImage.Asterisk);

        Label_MyRole.Content = "あなたは親です";
        Button_Connect.IsEnabled = false;
        Button_IOMonitor.IsEnabled = true;
        Button_IDMonitor.IsEnabled = true;
        Button_Config.IsEnabled = true;
      }
      //【子が接続したとき】
      else if (resBytes[11] == '1')
      {
        GlobalVar.MachineInfo.roleID = GlobalVar.MachineInfo.RoleID.CHILD;

        MessageBox.Show("あなたは子です。", "操作権限の割り当て", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        Label_MyRole.Content = "あなたは子です";
        Button_Connect.IsEnabled = false;
        Button_IOMonitor.IsEnabled = true;
        Button_IDMonitor.IsEnabled = true;
        Button_Config.IsEnabled = false;
      }
      //【接続台数オーバーしたとき、つまり、親と子が一台ずつのときに他の機器が接続されたとき】
      else
      {
        GlobalVar.MachineInfo.roleID = GlobalVar.MachineInfo.RoleID.CAPACITY_OVER;

        MessageBox.Show("接続台数オーバーです。", "操作権限の割り当て", MessageBoxButton.OK, MessageBoxImage.Hand);
        Label_MyRole.Content = "接続台数オーバーです";
      }
    }

    private void DetermineCommandID(ref byte[] resBytes)
    {
      // The command ID is copied from reply bytes 1 and 2 into the shared MachineInfo.
      GlobalVar.MachineInfo.commandID[0] = resBytes[1];
      GlobalVar.MachineInfo.commandID[1] = resBytes[2];
    }

    private void Button_IOMonitor_Click(object sender, RoutedEventArgs e)
    {
      // MonitorType selects the mode, and the new window is shown before this one closes; the next
      // two buttons follow the same pattern.
      Window_MainMonitor mm = new Window_MainMonitor(MonitorType.IOMonitor);
      mm.Show();
      this.Close();
    }

    private void Button_IDMonitor_Click(object sender, RoutedEventArgs e)
    {
      Window_MainMonitor mm = new Window_MainMonitor(MonitorType.IDMonitor);
      mm.Show();
      this.Close();
    }

    private void Button_Config_Click(object sender, RoutedEventArgs e)
    {
      Window_MainMonitor mm = new Window_MainMonitor(MonitorType.Config);
      mm.Show();
      this.Close();
    }

    private void Button_AboutThisSoftware_Click(object sender, RoutedEventArgs e)
    {
      // Enumerates top-level windows through Helper.EnumWindowCallBack, passing a zero handle as
      // the callback's extra argument, before the about window is shown.
      Helper.EnumWindows(new Helper.EnumWindowsDelegate(Helper.EnumWindowCallBack), IntPtr.Zero);
      Window_AboutThisSoftware about = new Window_AboutThisSoftware();
      about.Show();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void Button_Test2_Click(object sender, RoutedEventArgs e)
    {
      // Opens the WinForms UDP test form next to this window without closing it.
      Form1 f = new Form1();

      f.Show();
    }

    private void Button_Test3_Click(object sender, RoutedEventArgs e)
    {
      Window_BindingTest wbt = new Window_BindingTest();
      wbt.Show();
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
    }

    private void Window_Closed(object sender, EventArgs e)
    {
    }
    #endregion

    
  }
}
