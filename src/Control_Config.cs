/*
 * Fetches the debug unit's Wi-Fi settings into the form and sends edited settings back to it. Both
 * actions talk to the unit only for the PARENT role. The default gateway is taken as the unit's
 * address, and one TCP request and a 256-byte response are exchanged. The response must then pass
 * the CRC, positive-response and command-ID checks, in that order, before debugUnit_ changes. The
 * update button and settings grid stay disabled until a download succeeds. Click handlers use
 * mainWindow_, which is set only on Loaded, and the text-changed handlers reuse the validators of
 * the update path.
 */
namespace TorvaLin
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Net;
  using System.Net.Sockets;
  using System.Text.RegularExpressions;
  
  /// <summary>
  /// Control_Config.xaml の相互作用ロジック
  /// </summary>
  public partial class Control_Config : UserControl
  {
    /*Window_Monitorのインスタンスを格納するための変数*/
    Window_MainMonitor mainWindow_;
    /*UDP通信のRx側に使用するクライアント*/
    UdpClient udpRxClient_;
    /*UDP通信のTx側に使用するクライアント*/
    UdpClient udpTxClient_;

    /*DebugUnitを管理するクラスのインスタンスを変数に格納*/
    DebugUnit debugUnit_ = new DebugUnit();
    
    /*コントロールを管理するクラスのコンストラクタ*/
    public Control_Config()
    {
      // InitializeComponent creates the named controls, so it must run before InitializeWindow
      // touches them.
      InitializeComponent();
      // Starts with updating and the settings grid disabled, so nothing can be sent before a
      // successful download has filled the fields.
      InitializeWindow();
    }

    /*コントロールが読み込まれた時に実行される関数*/
    private void Control_Config_Loaded(object sender, RoutedEventArgs e)
    {
      /*Window_MainMonitorのインスタンスを変数に格納*/
      mainWindow_ = (Window_MainMonitor) Window.GetWindow(this);
    }
    
    /*画面初期化処理*/
    private void InitializeWindow()
    {
      /*Wi-Fi更新ボタンを無効化*/
      Button_UpdateWiFiSetting.IsEnabled = false;
      /*設定エリアメニューを無効化*/
      Grid_SettingMenu.IsEnabled = false;
      /*SSID関係ラベルを初期化*/
      Label_SSIDValidation.Content = "";
      /*Password関係ラベルを初期化*/
      Label_PasswordValidation.Content = "";
      /*IPアドレス関係ラベルを初期化*/
      Label_IPAddressValidation.Content = "";
    }

    /*『設定内容取得』ボタンがクリックされた時に実行される処理*/
    private void Button_DownloadWiFiSetting_Click(object sender, RoutedEventArgs e)
    {
      /*左ボタンメニューをすべて無効にする*/
      mainWindow_.DisableClickOfLeftSideMenu();

      /*自分自身を無効化*/
      Button_DownloadWiFiSetting.IsEnabled = false;

      /*Wi-Fi情報ダウンロード*/
      if (!DownloadWiFiSettingOrFalse(GlobalVar.MachineInfo.roleID))
      {
        // FailedDownloadWiFiSetting has already restored the left menu and this button on every
        // failure path, so returning is enough.
        return;
      }
      
      /*Wi-Fi情報取得成功*/
      SucceededDownloadWiFiSetting();
    }

    /*Wi-Fi情報ダウンロード*/
    private bool DownloadWiFiSettingOrFalse(GlobalVar.MachineInfo.RoleID roleId)
    {
      /*役割IDに合わせて処理を分ける*/
      switch (roleId)
      {
        /*親機役割*/
        case GlobalVar.MachineInfo.RoleID.PARENT: 
          /*デバッグユニットのIPアドレスを取得する*/
          string debugUnitIPAddr = Helper.GetDefaultGatewayIPAddress();
          // The client and stream start null and are filled by ConnectToDebugUnitOrFalse through
          // ref, so the same pair is later passed to the send, receive and close calls.
          TcpClient tcpClient = null;
          NetworkStream networkStream = null;
          // An empty string means no default gateway was found, so there is no address to connect
          // to.
          if(debugUnitIPAddr == "")
          {
            Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");
            MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。\r\nデバッグユニットに接続してください。", "IPアドレスの取得エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            // Puts the left menu and the download button back so the user can retry after
            // connecting.
            FailedDownloadWiFiSetting();
            return false;
          }

          /*TCPでデバッグユニットに接続する処理*/
          if (!Helper.ConnectToDebugUnitOrFalse(ref tcpClient, ref networkStream, debugUnitIPAddr))
          {
            // No message box is raised at this point when the connection fails.
            FailedDownloadWiFiSetting();
            return false;
          }
          /*Wi-Fi情報取得コマンド送信*/
          SendCommand.RequestWiFiSetting(ref networkStream);
          /*レスポンス受信*/
          byte[] rxDataRequestWiFiSetting = new byte[256];
          // The response is read into the fixed 256-byte buffer, and the socket is closed before
          // any check runs, so every failure below leaves no open connection.
          Helper.ReceiveResponseInTCP(ref networkStream, ref rxDataRequestWiFiSetting);
          /*TCP通信終了*/
          Helper.CloseSocketInTCP(ref tcpClient, ref networkStream);      

          /*渡されたデータに異常がないかをチェック*/
          if(!Helper.IsCRCMatched(ref rxDataRequestWiFiSetting))
          {
            // CRC is checked first so that the response code and command ID are never read from
            // corrupted data.
            MessageBox.Show("CRCの照合に失敗しました。\r\n再度『設定内容取得』を試みてください。", "CRC照合エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            FailedDownloadWiFiSetting();
            return false;
          }
          
          /*渡されたデータのResponseがポジティブレスポンスか*/
          int result = Helper.IsResponsePositive(ref rxDataRequestWiFiSetting);
          // Despite its name, IsResponsePositive returns an int, and only 0 counts as positive;
          // any other value fails without a message here.
          if (result != 0)
          {
            FailedDownloadWiFiSetting();
            return false;
          }

          /*渡されたデータにあるCommandIDが期待したCommandIDか*/
          if(!Helper.IsCommandIDMatched(ref rxDataRequestWiFiSetting))
          {
            // A command ID other than the expected one is reported to the user as missing
            // operation rights.
            MessageBox.Show("操作権限がありません。\r\n再度『参加する』からやり直してください。", "操作権限エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            FailedDownloadWiFiSetting();
            return false;
          }

          /*DebugUnitIPアドレス、ポート番号をセットする*/
          debugUnit_.SetWiFiInfo(rxDataRequestWiFiSetting);
          // debugUnit_ is filled from the raw response only after all three checks have passed.
          break;
        /*子機役割*/
        case GlobalVar.MachineInfo.RoleID.CHILD:
          /*なし*/
          break;
      }      

      // CHILD, or any role the switch does not list, reaches here with no network traffic and
      // returns true, so the success handler still fills the form from debugUnit_'s current
      // values.
      return true;
    }

    /*Wi-Fi情報取得失敗時処理*/
    private void FailedDownloadWiFiSetting()
    {
      /*左ボタンメニューをいじれるようにする*/
      mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.Config, GlobalVar.MachineInfo.roleID);

      /*自分自身は取得ボタンを有効に戻しておく*/
      Button_DownloadWiFiSetting.IsEnabled = true;
    }

    /*Wi-Fi情報取得成功時処理*/
    private void SucceededDownloadWiFiSetting()
    {
      /*debugUnitにセットされているSSIDと、設定内容取得*/
      TextBox_SSID.Text = debugUnit_.SSID;
      /*debugUnitにセットされているPasswordを取得*/
      TextBox_Password.Text = debugUnit_.Password;
      /*debugUnitにセットされているChannelを取得*/
      ComboBox_Channel.SelectedIndex = (int) debugUnit_.Channel;
      /*debugUnitにセットされているSecurityを取得*/
      ComboBox_Security.SelectedIndex = (int) debugUnit_.Security;
      /*debugUnitにセットされているIPアドレスを取得*/
      TextBox_IPAddress0.Text = debugUnit_.IPAddress[0];
      // IPAddress holds the four octets as strings, index 0 first, matching the four text boxes.
      TextBox_IPAddress1.Text = debugUnit_.IPAddress[1];
      TextBox_IPAddress2.Text = debugUnit_.IPAddress[2];
      TextBox_IPAddress3.Text = debugUnit_.IPAddress[3];

      /*左メニューボタンを使えるようにする*/
      mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.Config, GlobalVar.MachineInfo.roleID);
      /*自分自身の取得ボタンを有効に戻す*/
      Button_DownloadWiFiSetting.IsEnabled = true;
      /*Wi-Fi設定用のボタンを有効にする*/
      Button_UpdateWiFiSetting.IsEnabled = true;
      /*設定エリアメニューを有効にする*/
      Grid_SettingMenu.IsEnabled = true;

      /*取得完了を通知する*/
      MessageBox.Show("設定内容を取得しました。", "設定内容取得", MessageBoxButton.OK);
    }

    /*UDP送信処理*/
    private void UDPTxData(byte[] sendBytes, string ipAddr)
    {
      /*送信用のクライアントが生成されていなければ生成する*/
      if(udpTxClient_ == null)
      {
        // The sending client is created once on first use and reused for every later send.
        udpTxClient_ = new UdpClient();
      }

      /*通信する*/
      udpTxClient_.BeginSend(sendBytes, sendBytes.Length, ipAddr, 10020, new AsyncCallback(SendCallback), udpTxClient_);
    }

    /*送信完了時に実行される処理*/
    private void SendCallback(IAsyncResult ar)
    {
      // AsyncState is the client passed to BeginSend, so the send is ended on the same instance
      // that started it.
      UdpClient sendClient = (System.Net.Sockets.UdpClient) ar.AsyncState;

      try
      {
        // EndSend finishes the asynchronous send and raises any socket error it hit; both caught
        // cases are only logged to the console and swallowed.
        sendClient.EndSend(ar);
      }
      catch (SocketException se)
      {
        Console.WriteLine("送信エラー({0}/{1})", se.Message, se.ErrorCode);
        return;
      }
      catch (ObjectDisposedException)
      {
        // Raised when the client was closed before the pending send completed.
        Console.WriteLine("Socketは閉じられています。");
        return;
      }
    }

    /*『機器に設定する』ボタンがクリックされた時に実行される処理*/
    private void Button_UpdateWiFiSetting_Click(object sender, RoutedEventArgs e)
    {
        /*左ボタンメニューをすべて無効にする*/
        mainWindow_.DisableClickOfLeftSideMenu();

        /*自分自身を無効化*/
        Button_UpdateWiFiSetting.IsEnabled = false;
        /*設定エリアメニューを無効化*/
        Grid_SettingMenu.IsEnabled = false;

        /*Wi-Fi情報更新*/
        if (!UpdateWiFiSettingOrFalse(GlobalVar.MachineInfo.roleID))
        {
            // FailedUpdateWiFiSetting has already re-enabled the menu, this button and the
            // settings grid.
            return;
        }

        /*Wi-Fi情報更新成功*/
        SucceededUpdateWiFiSetting();
    }

    /*Wi-Fi情報更新*/
    private bool UpdateWiFiSettingOrFalse(GlobalVar.MachineInfo.RoleID roleId)
    {
      MessageBoxResult result;

      /*役割IDに合わせて処理を分ける*/
      switch (roleId)
      {
        /*親機役割*/
        case GlobalVar.MachineInfo.RoleID.PARENT:
          /*確認ダイアログ表示*/
          result = MessageBox.Show("現在の設定内容を送信してよろしいですか？", "設定送信確認", MessageBoxButton.YesNo, MessageBoxImage.Question);
          // Answering No is handled like any other failure: the UI is restored and nothing is
          // sent.
          if (result == MessageBoxResult.No)
          {
            FailedUpdateWiFiSetting();
            return false;
          }

          /*SSID検査*/
          if(ValidateSSID(TextBox_SSID.Text) != 0)
          {
            // Validation runs again here because the text-changed labels only warn and never block
            // typing or clicking.
            MessageBox.Show("SSIDの入力が正しくありません。", "SSIDの入力エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            FailedUpdateWiFiSetting();
            return false;
          }

          /*Password検査*/
          if(ValidatePassword(TextBox_Password.Text) != 0)
          {
            MessageBox.Show("PASSWORDの入力が正しくありません。", "PASSWORDの入力エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            FailedUpdateWiFiSetting();
            return false;
          }

          /*IPアドレス検査*/
          if(ValidateIPAddress(TextBox_IPAddress0.Text, (int)GlobalVar.DebugInfo.IPAddrSection.ONE) != 0 || ValidateIPAddress(TextBox_IPAddress1.Text, (int)GlobalVar.DebugInfo.IPAddrSection.TWO) != 0 || ValidateIPAddress(TextBox_IPAddress2.Text, (int)GlobalVar.DebugInfo.IPAddrSection.THREE) != 0 || ValidateIPAddress(TextBox_IPAddress3.Text, (int)GlobalVar.DebugInfo.IPAddrSection.FOUR) != 0)
          {
            // Each octet is checked against its own section range, and || stops at the first one
            // that fails.
            MessageBox.Show("IPアドレスの入力が正しくありません。", "IPアドレスの入力エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            FailedUpdateWiFiSetting();
            return false;
          }

          /*デバッグユニットのIPアドレスを取得する*/
          string debugUnitIPAddr = Helper.GetDefaultGatewayIPAddress();
          TcpClient tcpClient = null;
          NetworkStream networkStream = null;
          if(debugUnitIPAddr == "")
          {
            Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");
            MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。\r\nデバッグユニットに接続してください。", "IPアドレスの取得エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            // Unlike the download path, this also re-enables the settings grid so the user can
            // keep editing.
            FailedUpdateWiFiSetting();
            return false;
          }

          /*TCPでデバッグユニットに接続する処理*/
          if (!Helper.ConnectToDebugUnitOrFalse(ref tcpClient, ref networkStream, debugUnitIPAddr))
          {
            FailedUpdateWiFiSetting();
            return false;
          }

          // Only the SSID and the channel index are echoed to the console before sending.
          Console.WriteLine("TextBox_SSID:" + TextBox_SSID.Text);
          Console.WriteLine("ComboBox_Channel:" + ComboBox_Channel.SelectedIndex);

          /*Wi-Fi情報更新コマンド送信*/
          SendCommand.UpdateWiFiSetting(ref networkStream, TextBox_SSID.Text, TextBox_Password.Text, ComboBox_Channel.SelectedIndex + 1, ComboBox_Security.SelectedIndex, int.Parse(TextBox_IPAddress0.Text) + "." + int.Parse(TextBox_IPAddress1.Text) + "." + int.Parse(TextBox_IPAddress2.Text) +"." + int.Parse(TextBox_IPAddress3.Text));
          /*レスポンス受信*/
          byte[] rxDataUpdateWiFiSetting = new byte[256];
          // The command above sends the channel as SelectedIndex + 1, so item 0 means channel 1.
          // The address is rebuilt through int.Parse, so "192","168","001","010" goes out as
          // 192.168.1.10. Parsing cannot fail here because validation already required 1 to 3
          // ASCII digits per box.
          Helper.ReceiveResponseInTCP(ref networkStream, ref rxDataUpdateWiFiSetting);
          /*TCP通信終了*/
          Helper.CloseSocketInTCP(ref tcpClient, ref networkStream);      

          /*渡されたデータに異常がないかをチェック*/
          if(!Helper.IsCRCMatched(ref rxDataUpdateWiFiSetting))
          {
            MessageBox.Show("CRCの照合に失敗しました。\r\n再度『設定内容取得』を試みてください。", "CRC照合エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            FailedUpdateWiFiSetting();
            return false;
          }
    
          /*渡されたデータのResponseがポジティブレスポンスか*/
          int result_ = Helper.IsResponsePositive(ref rxDataUpdateWiFiSetting);
          // Same rule as for download: only 0 is positive.
          if (result_ != 0)
          {
            FailedUpdateWiFiSetting();
            return false;
          }

          /*渡されたデータにあるCommandIDが期待したCommandIDか*/
          if(!Helper.IsCommandIDMatched(ref rxDataUpdateWiFiSetting))
          {
            MessageBox.Show("操作権限がありません。\r\n再度『参加する』からやり直してください。", "操作権限エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            FailedUpdateWiFiSetting();
            return false;
          }

          // The cached copy is refreshed only after the unit's response has passed every check. It
          // stores the raw combo indices and the octet texts as typed.
          debugUnit_.SetWiFiInfo(TextBox_SSID.Text, TextBox_Password.Text, ComboBox_Channel.SelectedIndex, ComboBox_Security.SelectedIndex, TextBox_IPAddress0.Text + "." + TextBox_IPAddress1.Text + "." + TextBox_IPAddress2.Text + "." +TextBox_IPAddress3.Text);
          break;
        /*子機役割*/
        case GlobalVar.MachineInfo.RoleID.CHILD:
          /*なし*/
          break;
      }     

      // As in the download path, CHILD and unlisted roles return true without contacting the unit.
      return true;
    }

    /*Wi-Fi情報更新失敗時処理*/
    private void FailedUpdateWiFiSetting()
    {
      /*左ボタンメニューをいじれるようにする*/
      mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.Config, GlobalVar.MachineInfo.roleID);

      /*Wi-Fi情報更新ボタンを有効に戻しておく*/
      Button_UpdateWiFiSetting.IsEnabled = true;
      /*設定エリアメニューを有効に戻しておく*/
      Grid_SettingMenu.IsEnabled = true;
    }

    /*Wi-Fi情報更新成功時処理*/
    private void SucceededUpdateWiFiSetting()
    {
      /*左ボタンメニューをいじれるようにする*/
      mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.Config, GlobalVar.MachineInfo.roleID);

      /*Wi-Fi情報更新ボタンを有効に戻しておく*/
      Button_UpdateWiFiSetting.IsEnabled = true;
      // The settings grid is re-enabled here as well, because the click handler disabled it before
      // sending.
      Grid_SettingMenu.IsEnabled = true;

      /*通知して通信を終了する*/
      MessageBox.Show("デバッグユニットのWi-Fi情報を更新しました。\r\n通信を終了します。\r\nWi-Fi再接続後、ソフトウェアを再起動してください。", "設定の変更", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /*SSIDに変更があった場合*/
    private void TextBox_SSID_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Runs on every edit, so the label tracks the current text.
      UpdateLabelSSIDValidation();
    }

    /// <summary>
    /// Maps the code from ValidateSSID to the shared label: 0 clears the text and sets green, and
    /// -1 and -2 show a red reason.
    /// </summary>
    private void UpdateLabelSSIDValidation()
    {
      int result = ValidateSSID(TextBox_SSID.Text);

      switch(result)
      {
        /*緑OK, 赤NGラベルを更新*/
        case 0:
          Label_SSIDValidation.Foreground = Brushes.Green;
          Label_SSIDValidation.Content = "";
          break;
        case -1:
          Label_SSIDValidation.Foreground = Brushes.Red;
          Label_SSIDValidation.Content = "1～32文字までの長さで入力してください";
          break;  
        case -2:          
          Label_SSIDValidation.Foreground = Brushes.Red;
          Label_SSIDValidation.Content = "使用可能な文字は、半角英数字と\"_（アンダースコア）\"と\"-（ハイフン）\"のみです";
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Returns 0 when valid, -1 when the length is outside 1 to 32, and -2 when any character falls
    /// outside the allowed class. Length is tested first, so an empty string gives -1, and a
    /// 40-character string containing spaces also gives -1 rather than -2.
    /// </summary>
    private int ValidateSSID(string ssid)
    {
      /*文字数が足りない*/
      if(ssid.Length < 1 || ssid.Length > 32)
      {
        return -1;
      }
      /*使用できない記号*/
      if(Regex.IsMatch(ssid, @"[^0-9a-zA-Z-_]"))
      {
        return -2;
      }

      return 0;
    }

    /*Passwordに変更があった場合*/
    private void TextBox_Password_TextChanged(object sender, TextChangedEventArgs e)
    {
      UpdateLabelPasswordValidation();
    }

    private void UpdateLabelPasswordValidation()
    {
      // Same code-to-label mapping as for the SSID, using the password's 8 to 64 length message.
      int result = ValidatePassword(TextBox_Password.Text);

      switch(result)
      {
        /*緑OK, 赤NGラベルを更新*/
        case 0:
          Label_PasswordValidation.Foreground = Brushes.Green;
          Label_PasswordValidation.Content = "";
          break;
        case -1:
          Label_PasswordValidation.Foreground = Brushes.Red;
          Label_PasswordValidation.Content = "8～64文字までの長さで入力してください";
          break;  
        case -2:          
          Label_PasswordValidation.Foreground = Brushes.Red;
          Label_PasswordValidation.Content = "使用可能な文字は、半角英数字と\"_（アンダースコア）\"と\"-（ハイフン）\"のみです";
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// The rules are the same as for the SSID, except the length range is 8 to 64 inclusive.
    /// </summary>
    private int ValidatePassword(string password)
    {
      /*文字数が足りない*/
      if(password.Length < 8 || password.Length > 64)
      {
        Console.WriteLine("Not Accepted String Length.");
        return -1;
      }
      
      /*使用できない記号*/
      if(Regex.IsMatch(password, @"[^0-9a-zA-Z-_]"))
      {
        Console.WriteLine("Forbiden String.");
        return -2;
      }

      return 0;
    }

    /*いずれかのIPアドレスフォルダに変更があった場合*/
    private void TextBox_IPAddressAny_TextChanged()
    {
      // Sections are checked in order and checking stops at the first invalid one, so the single
      // label shows the earliest octet's error. A valid section sets the label green and empty, so
      // it stays clear only when all four pass.
      if(UpdateLabelIPAddressValidation(TextBox_IPAddress0.Text, (int)GlobalVar.DebugInfo.IPAddrSection.ONE) != 0)
      {
        return;
      }
      
      if(UpdateLabelIPAddressValidation(TextBox_IPAddress1.Text, (int)GlobalVar.DebugInfo.IPAddrSection.TWO) != 0)
      {
        return;
      }
      
      if(UpdateLabelIPAddressValidation(TextBox_IPAddress2.Text, (int)GlobalVar.DebugInfo.IPAddrSection.THREE) != 0)
      {
        return;
      }
      
      if(UpdateLabelIPAddressValidation(TextBox_IPAddress3.Text, (int)GlobalVar.DebugInfo.IPAddrSection.FOUR) != 0)
      {
        return;
      }
    }

    /*IPアドレス第一区間に変更があった場合*/
    private void TextBox_IPAddress0_TextChanged(object sender, TextChangedEventArgs e)
    {
      // All four box handlers revalidate every octet, not only the box that changed.
      TextBox_IPAddressAny_TextChanged();
    }
    
    /*IPアドレス第二区間に変更があった場合*/
    private void TextBox_IPAddress1_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox_IPAddressAny_TextChanged();
    }

    /*IPアドレス第三区間に変更があった場合*/
    private void TextBox_IPAddress2_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox_IPAddressAny_TextChanged();
    }

    /*IPアドレス第四区間に変更があった場合*/
    private void TextBox_IPAddress3_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox_IPAddressAny_TextChanged();
    }
    
    /// <summary>
    /// Returns the same code that it displays, so the caller can stop at the first failing section.
    /// </summary>
    private int UpdateLabelIPAddressValidation(string ip, int section)
    {
      int result = ValidateIPAddress(ip, section);

      switch(result)
      {
        /*緑OK, 赤NGラベルを更新*/
        case 0:
          Label_IPAddressValidation.Foreground = Brushes.Green;
          Label_IPAddressValidation.Content = "";
          return 0;
        /*文字数関係*/
        case -1:
          Label_IPAddressValidation.Foreground = Brushes.Red;
          Label_IPAddressValidation.Content = "各入力フォームは1～3文字までの長さで入力してください";
          return -1;
        /*数字以外の文字が入力されている*/
        case -2:
          Label_IPAddressValidation.Foreground = Brushes.Red;
          Label_IPAddressValidation.Content = "使用可能な文字は、半角数字のみです";
          return -2;
        /*セクションの大切な数字限定<Section0>*/
        case -10:
          Label_IPAddressValidation.Foreground = Brushes.Red;
          Label_IPAddressValidation.Content = "IPアドレスの1番目の数字は1～223までの値で入力してください";
          return -10;
        /*セクションの大切な数字限定<Section1>*/
        case -11:
          Label_IPAddressValidation.Foreground = Brushes.Red;
          Label_IPAddressValidation.Content = "IPアドレスの2番目の数字は0～255までの値で入力してください";
          return -11;
        /*セクションの大切な数字限定<Section2>*/
        case -12:
          Label_IPAddressValidation.Foreground = Brushes.Red;
          Label_IPAddressValidation.Content = "IPアドレスの3番目の数字は0～255までの値で入力してください";
          return -12;
        /*セクションの大切な数字限定<Section3>*/
        case -13:
          Label_IPAddressValidation.Foreground = Brushes.Red;
          Label_IPAddressValidation.Content = "IPアドレスの4番目の数字は1～254までの値で入力してください";
          return -13;
        default:
          return 0;
      }

    }

    /// <summary>
    /// Returns -1 for a length outside 1 to 3, -2 for any non-digit, or a section-specific range
    /// code. For example, "256" in section TWO has a valid length and only digits, then fails 0 to
    /// 255 and gives -11. "0" in section ONE gives -10, and "1a" gives -2.
    /// </summary>
    private int ValidateIPAddress(string ip, int section)
    {
      /*文字数が足りない*/
      if(ip.Length < 1 || ip.Length > 3)
      {
        Console.WriteLine("Not Accepted String Length.");
        return -1;
      }
      
      /*使用できない記号*/
      if(Regex.IsMatch(ip, @"[^0-9]"))
      {
        Console.WriteLine("Forbiden String.");
        return -2;
      }

      // Parse is safe here: the checks above leave at most three ASCII digits, so the largest
      // possible value is 999.
      int value = int.Parse(ip);
      switch(section)
      {
        case (int)GlobalVar.DebugInfo.IPAddrSection.ONE:
          if(1 > value || value > 223)
          {
            return -10;
          }
          break;
        case (int)GlobalVar.DebugInfo.IPAddrSection.TWO:
          if(0 > value || value > 255)
          {
            return -11;
          }
          break;
        case (int)GlobalVar.DebugInfo.IPAddrSection.THREE:
          if(0 > value || value > 255)
          {
            return -12;
          }
          break;
        case (int)GlobalVar.DebugInfo.IPAddrSection.FOUR:
          // The fourth octet range 1 to 254 excludes both 0 and 255.
          if(1 > value || value > 254)
          {
            return -13;
          }
          break;
      }

      // A section value that matches no case passes once the length and digit checks have passed.
      return 0;
    }
  }
}
