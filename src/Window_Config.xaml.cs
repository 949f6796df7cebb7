/*
 * Lets the user read and change a debug unit's Wi-Fi settings (SSID, password, channel, security
 * mode and IP address) over TCP, and checks the typed values as they are entered. A download sends
 * a request to the default gateway, checks the CRC of the reply, keeps it in debugUnit_ and copies
 * it into the controls, which also unlocks editing. An update asks for confirmation, validates
 * every field again, sends the values over a new connection and checks the CRC of the reply. Only
 * the PARENT role talks to the unit; CHILD skips communication and reports success. TextChanged
 * handlers share the Validate methods with the update path and write any error into one label per
 * field group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace TorvaLin
{
    /// <summary>
    /// Window_Config.xaml の相互作用ロジック
    /// </summary>
    public partial class Window_Config : Window
    {
        private UdpClient udpRxClient_;
        private UdpClient udpTxClient_;

        /// <summary>
        /// Holds the settings from the last verified download or update;
        /// SucceededDownloadWiFiSetting reads its properties to fill the controls.
        /// </summary>
        private DebugUnit debugUnit_ = new DebugUnit();

        public Window_Config()
        {
            // Must run first because it creates the named controls that InitializeWindow and every
            // handler use.
            InitializeComponent();
            InitializeWindow();
        }

        // ウィンドウ初期化処理
        private void InitializeWindow()
        {
            // The update button and the settings grid stay disabled until a download succeeds, so
            // nothing can be sent before the fields were filled from the unit.
            Button_Config.IsEnabled = false;
            Button_UpdateWiFiSetting.IsEnabled = false;
            Grid_SettingMenu.IsEnabled = false;

            // Clears the validation labels so no error shows before the user has typed anything.
            Label_SSIDValidation.Content = "";
            Label_PasswordValidation.Content = "";
            Label_IPAddressValidation.Content = "";
        }

        private void Button_IOMonitor_Click(object sender, RoutedEventArgs e)
        {
            // Opens the other screen and closes this one, so any downloaded settings held in
            // debugUnit_ are dropped.
            Window_IOMonitor window = new Window_IOMonitor();
            window.Show();
            this.Close();
        }

        private void Button_IDMonitor_Click(object sender, RoutedEventArgs e)
        {
            Window_IDMonitor window = new Window_IDMonitor();
            window.Show();
            this.Close();
        }

        private void Button_Config_Click(object sender, RoutedEventArgs e)
        {
            // do Nothing
        }

        private void Button_AboutThisSoftware_Click(object sender, RoutedEventArgs e)
        {
            // Opened without closing this window, so the settings being edited are kept.
            Window_AboutThisSoftware window = new Window_AboutThisSoftware();
            window.Show();
        }

        private void Button_DownloadWiFiSetting_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the blocking TCP exchange runs so it cannot be started twice; both
            // the failure and success paths enable it again.
            Button_DownloadWiFiSetting.IsEnabled = false;

            // The helper has already restored the buttons and shown any message on failure, so the
            // handler just returns.
            if (!DownloadWiFiSettingOrFalse(GlobalVar.MachineInfo.roleID))
            {
                return;
            }

            SucceededDownloadWiFiSetting();
        }

        private bool DownloadWiFiSettingOrFalse(GlobalVar.MachineInfo.RoleID roleId)
        {
            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    string defaultGatewayIPAddress = Helper.GetDefaultGatewayIPAddress();
                    TcpClient transTCP = null;
                    NetworkStream ns = null;

                    // An empty string from Helper.GetDefaultGatewayIPAddress means no gateway was
                    // found, so the unit cannot be reached.
                    if (defaultGatewayIPAddress == "")
                    {
                        System.Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");
                        MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。\r\nデバッグユニットに接続してください。");
                        FailedDownloadWiFiSetting();
                        return false;
                    }

                    if (!Helper.ConnectToDebugUnitOrFalse(ref transTCP, ref ns, defaultGatewayIPAddress))
                    {
                        FailedDownloadWiFiSetting();
                        return false;
                    }

                    // Request, receive and close use one connection; ns is passed by ref through
                    // each Helper call.
                    SendCommand.RequestWiFiSetting(ref ns);

                    // The reply is read into a fixed 256-byte buffer, and the CRC check and
                    // SetWiFiInfo are both given this whole buffer.
                    byte[] recvBytes = new byte[256];
                    Helper.ReceiveResponseInTCP(ref ns, ref recvBytes);

                    // The socket is closed before the CRC check, so the connection is released
                    // whether or not the reply is valid.
                    Helper.CloseSocketInTCP(ref transTCP, ref ns);

                    if (!Helper.IsCRCMatched(ref recvBytes))
                    {
                        MessageBox.Show("CRCの照合に失敗しました。\r\n再度『設定内容取得』を試みてください。", "CRC照合エラー");
                        FailedDownloadWiFiSetting();
                        return false;
                    }

                    // Only a reply that passed the CRC check reaches debugUnit_; a failed check
                    // leaves the earlier settings in place.
                    debugUnit_.SetWiFiInfo(recvBytes);
                    break;

                // No communication happens for CHILD, yet true is returned, so the caller runs the
                // success path with whatever debugUnit_ already holds.
                case GlobalVar.MachineInfo.RoleID.CHILD:
                    // do Nothing
                    break;
            }

            return true;
        }

        private void FailedDownloadWiFiSetting()
        {
            Button_DownloadWiFiSetting.IsEnabled = true;
        }

        private void SucceededDownloadWiFiSetting()
        {
            // Setting each Text fires its TextChanged handler, so the validation labels are
            // updated for the downloaded values.
            TextBox_SSID.Text = debugUnit_.SSID;
            TextBox_Password.Text = debugUnit_.Password;
            // Channel and Security are used directly as combo box indices, so the item order in
            // each combo must match those values.
            ComboBox_Channel.SelectedIndex = (int)debugUnit_.Channel;
            ComboBox_Security.SelectedIndex = (int)debugUnit_.Security;
            TextBox_IPAddress0.Text = debugUnit_.IPAddress[0];
            TextBox_IPAddress1.Text = debugUnit_.IPAddress[1];
            TextBox_IPAddress2.Text = debugUnit_.IPAddress[2];
            TextBox_IPAddress3.Text = debugUnit_.IPAddress[3];

            Button_DownloadWiFiSetting.IsEnabled = true;
            // Editing and sending unlock only here, after a verified download.
            Button_UpdateWiFiSetting.IsEnabled = true;
            Grid_SettingMenu.IsEnabled = true;

            MessageBox.Show("設定内容を取得しました。", "設定内容取得");
        }

        private void UDPTxData(byte[] sendBytes, string ipAddr)
        {
            if (this.udpTxClient_ == null)
            {
                this.udpTxClient_ = new UdpClient();
            }
            this.udpTxClient_.BeginSend(sendBytes, sendBytes.Length, ipAddr, 10020, SendCallback, this.udpTxClient_);
        }

        private void SendCallback(IAsyncResult ar)
        {
            UdpClient tmpUdpTxClient = (UdpClient)ar.AsyncState;
            try
            {
                tmpUdpTxClient.EndSend(ar);
            }
            catch (SocketException ex)
            {
                Console.WriteLine("送信エラー({0}/{1})", ex.Message, ex.ErrorCode);
            }
            catch (ObjectDisposedException)
            {
                Console.WriteLine("Socketは閉じられています。");
            }
        }

        private void Button_UpdateWiFiSetting_Click(object sender, RoutedEventArgs e)
        {
            // Both are disabled during the confirmation and exchange; every false return has
            // already re-enabled them through FailedUpdateWiFiSetting.
            Button_UpdateWiFiSetting.IsEnabled = false;
            Grid_SettingMenu.IsEnabled = false;

            if (!this.UpdateWiFiSettingOrFalse(GlobalVar.MachineInfo.roleID))
            {
                return;
            }

            SucceededUpdateWiFiSetting();
        }

        private bool UpdateWiFiSettingOrFalse(GlobalVar.MachineInfo.RoleID roleId)
        {
            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    MessageBoxResult result = MessageBox.Show("現在の設定内容を送信してよろしいですか？", "設定送信確認", 
                                                              MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Answering No stops before any validation or network access.
                    if (result == MessageBoxResult.No)
                    {
                        FailedUpdateWiFiSetting();
                        return false;
                    }

                    // Validation runs again here because the live labels only warn and do not stop
                    // the user from clicking update with invalid fields.
                    if (this.ValidateSSID(this.TextBox_SSID.Text) != 0)
                    {
                        MessageBox.Show("SSIDの入力が正しくありません。", "SSIDの入力エラー");
                        FailedUpdateWiFiSetting();
                        return false;
                    }

                    if (this.ValidatePassword(this.TextBox_Password.Text) != 0)
                    {
                        MessageBox.Show("PASSWORDの入力が正しくありません。", "PASSWORDの入力エラー");
                        FailedUpdateWiFiSetting();
                        return false;
                    }

                    // The || stops at the first invalid part, and any failing part gives the same
                    // generic message; the label shows which part and why.
                    if (this.ValidateIPAddress(this.TextBox_IPAddress0.Text, (int)GlobalVar.DebugInfo.IPAddrSection.ONE) != 0
                     || this.ValidateIPAddress(this.TextBox_IPAddress1.Text, (int)GlobalVar.DebugInfo.IPAddrSection.TWO) != 0
                     || this.ValidateIPAddress(this.TextBox_IPAddress2.Text, (int)GlobalVar.DebugInfo.IPAddrSection.THREE) != 0
                     || this.ValidateIPAddress(this.TextBox_IPAddress3.Text, (int)GlobalVar.DebugInfo.IPAddrSection.FOUR) != 0)
                    {
                        MessageBox.Show("IPアドレスの入力が正しくありません。", "IPアドレスの入力エラー");
                        FailedUpdateWiFiSetting();
                        return false;
                    }

                    string defaultGatewayIPAddress = Helper.GetDefaultGatewayIPAddress();
                    TcpClient transTCP = null;
                    NetworkStream ns = null;

                    if (defaultGatewayIPAddress == "")
                    {
                        System.Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");
                        MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。\r\nデバッグユニットに接続してください。");
                        FailedUpdateWiFiSetting();
                        return false;
                    }

                    if (!Helper.ConnectToDebugUnitOrFalse(ref transTCP, ref ns, defaultGatewayIPAddress))
                    {
                        FailedUpdateWiFiSetting();
                        return false;
                    }

                    System.Console.WriteLine("TextBox_SSID:" + TextBox_SSID.Text);
                    System.Console.WriteLine("ComboBox_Channel:" + ComboBox_Channel.SelectedIndex);
                    SendCommand.UpdateWiFiSetting(ref ns, TextBox_SSID.Text, TextBox_Password.Text, ComboBox_Channel.SelectedIndex + 1, ComboBox_Security.SelectedIndex,
                        int.Parse(TextBox_IPAddress0.Text) + "." + int.Parse(TextBox_IPAddress1.Text) + "." + int.Parse(TextBox_IPAddress2.Text) + "." + int.Parse(TextBox_IPAddress3.Text));

                    byte[] recvBytes = new byte[256];
                    Helper.ReceiveResponseInTCP(ref ns, ref recvBytes);

                    Helper.CloseSocketInTCP(ref transTCP, ref ns);

                    if (!Helper.IsCRCMatched(ref recvBytes))
                    {
                        MessageBox.Show("CRCの照合に失敗しました。\r\n再度『設定内容取得』を試みてください。", "CRC照合エラー");
                        FailedUpdateWiFiSetting();
                        return false;
                    }

                    // debugUnit_ is updated only after the unit's reply passes the CRC check; it
                    // stores the raw SelectedIndex for the channel and the unparsed text of each
                    // part.
                    debugUnit_.SetWiFiInfo(TextBox_SSID.Text, 
                                           TextBox_Password.Text, 
                                           ComboBox_Channel.SelectedIndex, 
                                           ComboBox_Security.SelectedIndex, 
                                           TextBox_IPAddress0.Text + "." + TextBox_IPAddress1.Text +"."+TextBox_IPAddress2.Text+"."+TextBox_IPAddress3.Text);

                    break;

                case GlobalVar.MachineInfo.RoleID.CHILD:
                    // do nothing
                    break;
            }

            return true;
        }

        private void FailedUpdateWiFiSetting()
        {
            Button_UpdateWiFiSetting.IsEnabled = true;
            Grid_SettingMenu.IsEnabled = true;
        }

        private void SucceededUpdateWiFiSetting()
        {
            Button_UpdateWiFiSetting.IsEnabled = true;
            Grid_SettingMenu.IsEnabled = true;

            // Controls are enabled again, but the message tells the user the session is over and
            // the app must be restarted after reconnecting to Wi-Fi.
            MessageBox.Show("デバッグユニットのWi-Fi情報を更新しました。\r\n通信を終了します。\r\nWi-Fi再接続後、アプリを再起動してください。", "設定の変更");
        }

        // SSIDのTextboxに入力がなされた時の処理
        private void TextBox_SSID_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateLabelSSIDValidation();
        }

        // SSIDのValidationを更新する
        private void UpdateLabelSSIDValidation()
        {
            int retVal;

            // Return codes: 0 means valid and clears the label, -1 means the length is wrong, -2
            // means a character is not allowed; the green foreground only matters if content is
            // set later.
            if ((retVal = ValidateSSID(TextBox_SSID.Text)) == 0)
            {
                Label_SSIDValidation.Foreground = System.Windows.Media.Brushes.Green;
                Label_SSIDValidation.Content = "";
            }
            else if (retVal == -1)
            {
                Label_SSIDValidation.Foreground = System.Windows.Media.Brushes.Red;
                Label_SSIDValidation.Content = "1～32文字までの長さで入力してください";
            }
            else if (retVal == -2)
            {
                Label_SSIDValidation.Foreground = System.Windows.Media.Brushes.Red;
                Label_SSIDValidation.Content = "使用可能な文字は、半角英数字と\"_（アンダースコア）\"と\"-（ハイフン）\"のみです";
            }
            return;
        }

        // SSIDのバリデーションを行い、結果を戻り値として返却する
        private int ValidateSSID(string ssid)
        {
            // 1～32文字でないとき
            if (ssid.Length < 1 || ssid.Length > 32)
            {
                return -1;
            }
            //  英数字と"_"と"-"以外は×（正規表現で照合
            if (Regex.IsMatch(ssid, "[^0-9a-zA-Z-_]"))
            {
                return -2;
            }

            return 0;
        }

        private void TextBox_Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateLabelPasswordValidation();
        }

        // Passwordのバリデーションを更新する
        private void UpdateLabelPasswordValidation()
        {
            int retVal;

            // Uses the same 0 / -1 / -2 codes as the SSID label, with the length range changed to
            // 8–64.
            if ((retVal = ValidatePassword(TextBox_Password.Text)) == 0)
            {
                Label_PasswordValidation.Foreground = System.Windows.Media.Brushes.Green;
                Label_PasswordValidation.Content = "";
            }
            else if (retVal == -1)
            {
                Label_PasswordValidation.Foreground = System.Windows.Media.Brushes.Red;
                Label_PasswordValidation.Content = "8～64文字までの長さで入力してください";
            }
            else if (retVal == -2)
            {
                Label_PasswordValidation.Foreground = System.Windows.Media.Brushes.Red;
                Label_PasswordValidation.Content ="使用可能な文字は、半角英数字と\"_（アンダースコア）\"と\"-（ハイフン）\"のみです";
            }
            return;
        }

        // PASSWORDのバリデーションを行い、結果を戻り値として返却する
        private int ValidatePassword(string password)
        {
            // 8～64文字でないとき
            if (password.Length < 8 || password.Length > 64)
            {
                System.Console.WriteLine("Not Accepted String Length.");
                return -1;
            }
            //  英数字と"_"と"-"以外は×（正規表現で照合
            if (Regex.IsMatch(password, "[^0-9a-zA-Z-_]"))
            {
                System.Console.WriteLine("Forbiden String.");
                return -2;
            }

            return 0;
        }

        private void TextBox_IPAddressAny_TextChanged()
        {
            // All four parts are checked in order on every change in any box and stop at the first
            // failure, so the shared label shows only the earliest error. With part 1 "300" and
            // part 3 "x", the label shows the first-number message, and the part 3 error appears
            // only once part 1 is fixed.
            if (UpdateLabelIPAddressValidation(TextBox_IPAddress0.Text, (int)GlobalVar.DebugInfo.IPAddrSection.ONE) != 0)
            {
                return;
            }
            else if (UpdateLabelIPAddressValidation(TextBox_IPAddress1.Text, (int)GlobalVar.DebugInfo.IPAddrSection.TWO) != 0)
            {
                return;
            }
            else if (UpdateLabelIPAddressValidation(TextBox_IPAddress2.Text, (int)GlobalVar.DebugInfo.IPAddrSection.THREE) != 0)
            {
                return;
            }
            else if (UpdateLabelIPAddressValidation(TextBox_IPAddress3.Text, (int)GlobalVar.DebugInfo.IPAddrSection.FOUR) != 0)
            {
                return;
            }
        }

        private void TextBox_IPAddress0_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox_IPAddressAny_TextChanged();
        }

        private void TextBox_IPAddress1_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox_IPAddressAny_TextChanged();
        }

        private void TextBox_IPAddress2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox_IPAddressAny_TextChanged();
        }

        private void TextBox_IPAddress3_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox_IPAddressAny_TextChanged();
        }

        // IPアドレスのValidationを更新する
        private int UpdateLabelIPAddressValidation(string ip, int section)
        {
            int retVal;

            // Each code maps to one message; 0 clears the label, and only a passing last part
            // leaves it empty after the chain in TextBox_IPAddressAny_TextChanged.
            switch (retVal = ValidateIPAddress(ip, section))
            {
                case 0:
                    Label_IPAddressValidation.Foreground = System.Windows.Media.Brushes.Green;
                    Label_IPAddressValidation.Content = "";
                    break;
                case -1:
                    Label_IPAddressValidation.Foreground = System.Windows.Media.Brushes.Red;
                    Label_IPAddressValidation.Content = "各入力フォームは1～3文字までの長さで入力してください";
                    break;
                case -2:
                    Label_IPAddressValidation.Foreground = System.Windows.Media.Brushes.Red;
                    Label_IPAddressValidation.Content = "使用可能な文字は、半角数字のみです";
                    break;
                case -10:
                    Label_IPAddressValidation.Foreground = System.Windows.Media.Brushes.Red;
                    Label_IPAddressValidation.Content = "IPアドレスの1番目の数字は1～223までの値で入力してください";
                    break;
                case -11:
                    Label_IPAddressValidation.Foreground = System.Windows.Media.Brushes.Red;
                    Label_IPAddressValidation.Content = "IPアドレスの2番目の数字は0～255までの値で入力してください";
                    break;
                case -12:
                    Label_IPAddressValidation.Foreground = System.Windows.Media.Brushes.Red;
                    Label_IPAddressValidation.Content = "IPアドレスの3番目の数字は0～255までの値で入力してください";
                    break;
                case -13:
                    Label_IPAddressValidation.Foreground = System.Windows.Media.Brushes.Red;
                    Label_IPAddressValidation.Content = "IPアドレスの4番目の数字は1～254までの値で入力してください";
                    break;
                default:
                    return 0;
            }

            return retVal;
        }

        /// <summary>
        /// Returns 0 when valid, -1 for bad length, -2 for non-digits, or -10 to -13 for the range
        /// of parts one to four.
        /// </summary>
        private int ValidateIPAddress(string ip, int section)
        {
            // 1~3文字でないとき
            if (ip.Length < 1 || ip.Length > 3)
            {
                System.Console.WriteLine("Not Accepted String Length.");
                return -1;
            }
            // 0~9までの数値以外が含まれていれば　×（正規表現で照合）
            if (Regex.IsMatch(ip, "[^0-9]"))
            {
                System.Console.WriteLine("Forbiden String.");
                return -2;
            }
            // 区切りごとに値の範囲を照合
            int convedIPAddr = int.Parse(ip);
            switch (section)
            {
                case (int)GlobalVar.DebugInfo.IPAddrSection.ONE:
                    // The first part must be 1–223; 0 and values of 224 and above, which fall in
                    // the multicast and reserved ranges, are rejected.
                    if (1 > convedIPAddr || convedIPAddr > 223)
                    {
                        return -10;
                    }
                    break;

                case (int)GlobalVar.DebugInfo.IPAddrSection.TWO:
                    // With digits only, the value can only fail by going above 255, for example
                    // "300" gives -11.
                    if (0 > convedIPAddr || convedIPAddr > 255)
                    {
                        return -11;
                    }
                    break;

                case (int)GlobalVar.DebugInfo.IPAddrSection.THREE:
                    if (0 > convedIPAddr || convedIPAddr > 255)
                    {
                        return -12;
                    }
                    break;

                case (int)GlobalVar.DebugInfo.IPAddrSection.FOUR:
                    // The last part must be 1–254, so 0 and 255 are rejected; "255" gives -13.
                    if (1 > convedIPAddr || convedIPAddr > 254)
                    {
                        return -13;
                    }
                    break;
            }

            // A section value outside the four cases skips the range check and counts as valid.
            return 0;
        }
    }
}
