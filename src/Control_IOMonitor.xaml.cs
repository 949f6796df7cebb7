/*
 * Shows a 512-address I/O bit map that arrives over UDP, lets a parent-role user force 32 output
 * bits, and runs the start and end exchanges for monitoring. A start click first opens a UDP
 * client bound to port 10011 and starts receiving. For the parent role it then sends an end
 * command over UDP, connects by TCP to the address Helper.GetDefaultGatewayIPAddress returns,
 * sends the start command and checks the reply. The asynchronous receive callback runs off the UI
 * thread: it decodes monitor packets into ioMonitor_ under a lock, and it moves the shared static
 * UDPState_.state_ when an end response arrives. A 300 ms DispatcherTimer redraws the selected
 * 64-address page from ioMonitor_ and acts on state_, so changes made on the socket thread reach
 * buttons and the status line on the next tick. Force-output, release and end commands go out as
 * UDP datagrams to port 10020 of that same address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using System.Threading;
using System.Net.Sockets;
using System.Net;

using System.Windows.Threading;

namespace TorvaLin
{
    /// <summary>
    /// Control_IOMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class Control_IOMonitor : UserControl
    {
        //************************************************************
        // メンバ変数
        //************************************************************
        private enum ProgressStateCode
        {
            /// <summary>
            /// Each code picks one case in UpdateProgressStatus, which sets the progress bar value
            /// and the status label text, weight and colour. START_IOMONITOR_BEGIN is the only code
            /// with no case there, so passing it only triggers the repaint at the end of that
            /// method.
            /// </summary>
            INITIAL,
            CLOSE,
            START_IOMONITOR_BEGIN,
            START_IOMONITOR_SEND_END_IOMONITOR,
            START_IOMONITOR_GET_IPADDRESS,
            START_IOMONITOR_BEFORE_CONNECT,
            START_IOMONITOR_CONNECT,
            START_IOMONITOR_SEND_START_IOMONITOR,
            START_IOMONITOR_WAIT_RESPONSE,
            START_IOMONITOR_CLOSE_SOCKET,
            START_IOMONITOR_CHECK_CRC,
            START_IOMONITOR_CHECK_RES_POSITIVE,
            START_IOMONITOR_CHECK_ID,
            START_IOMONITOR_SUCCESS,
            START_IOMONITOR_ERROR_BEFORE_CONNECT,
            START_IOMONITOR_ERROR_CONNECT,
            START_IOMONITOR_ERROR_CHECK_CRC,
            START_IOMONITOR_ERROR_CHECK_RES_POSITIVE,
            START_IOMONITOR_ERROR_CHECK_ID,
            END_IOMONITOR_STATE0,
            END_IOMONITOR_STATE1,
            END_IOMONITOR_STATE2,
            END_IOMONITOR_STATE3,
            END_IOMONITOR_SUCCESS,
            END_IOMONITOR_ERROR,
            IN_IOMONITOR_TIMEOUT,
        };
        /// <summary>
        /// Static, so it is shared by every instance of this control, and it is written both from
        /// the UDP receive thread and from the UI thread. Its default value is CLOSE, the first
        /// member, so monitoring starts in the closed state without any explicit set.
        /// </summary>
        public static class UDPState_
        {
            public enum State
            {
                /// <summary>
                /// IN_MONITOR is set when a start succeeds; a parent's end request sets
                /// IN_ENDMONITOR; the end response or the 8 s end timer turns that into
                /// SUCCEEDED_ENDMONITOR or FAILED_ENDMONITOR; the next tick then moves these on to
                /// CLOSE or back to IN_MONITOR. A receive timeout sets CLOSE directly.
                /// </summary>
                CLOSE,
                IN_MONITOR,
                IN_ENDMONITOR,
                SUCCEEDED_ENDMONITOR,
                FAILED_ENDMONITOR,
            };
            public static State state_;
        }

        /// <summary>
        /// Tracks which of the eight 64-address pages is selected; every tick asks it for the page
        /// to draw.
        /// </summary>
        BaseIOButtonContainer baseIOButtonContainer_ = new BaseIOButtonContainer();
        /// <summary>
        /// Holds the 32 force-output toggles, the four base-address switches that add up to the
        /// base address, and whether forcing is switched on.
        /// </summary>
        ForceOutButtonContainer forceOutButtonContainer_ = new ForceOutButtonContainer();
        /// <summary>
        /// Last decoded bit map. The receive thread rewrites it and the UI tick reads it; both do
        /// so inside lock (ioMonitor_), so a half-written packet is never drawn.
        /// </summary>
        IOMonitor ioMonitor_ = new IOMonitor();
        /// <summary>
        /// Set only in the Loaded handler; the start, end and timeout paths call into it, so they
        /// depend on the control having been loaded into a Window_MainMonitor.
        /// </summary>
        Window_MainMonitor mainWindow_;
        /// <summary>
        /// A single client for both sending and receiving. OpenUDPSocket binds it to port 10011 and
        /// starts receiving only while the field is null; UDPTxData creates an unbound one when it
        /// is null. Both end paths close it and set it back to null.
        /// </summary>
        UdpClient udpClient_;
        /// <summary>
        /// Target host for every UDP send. It is set in the parent branch of StartIOMonitorOrFalse.
        /// </summary>
        String debugUnitIPv4_;
        /// <summary>
        /// 300 ms display and state timer, created once in the constructor and never stopped in
        /// this control.
        /// </summary>
        DispatcherTimer dispatcherTimer_;
        /// <summary>
        /// Created on the first end request; each end request starts it, and it is stopped either
        /// by a matching end response or by its own first tick.
        /// </summary>
        DispatcherTimer timeoutEndIOMonitorResponseTimer_;

        /// <summary>
        /// Ticks since the last monitor packet that passed the header check. The tick increments it
        /// only in IN_MONITOR, and ReceiveIOMonitorData resets it on the socket thread.
        /// </summary>
        int timeoutCount_;

        //************************************************************
        // メソッド
        //************************************************************
        public Control_IOMonitor()
        {
            InitializeComponent();

            // Runs before the timer is made, so base page 0 is already selected when the first
            // tick asks for the current page.
            InitializeWindow();

            // Role-based enabling happens once, at construction; later start and end paths change
            // the buttons again.
            LimitControlByRoleID(GlobalVar.MachineInfo.roleID);

            // Passed by ref so the helper can create the timer and store it in the field; the
            // timer starts right away and keeps ticking whether or not monitoring is running.
            MakeDispatcherTimer(ref dispatcherTimer_);
        }

        private void Control_IOMonitor_Loaded(object sender, RoutedEventArgs e)
        {
            // The start, end and timeout paths all use mainWindow_ to enable or disable the
            // left-side menu, so they need this assignment to have happened first.
            mainWindow_ = (Window_MainMonitor)Window.GetWindow(this);
        }

        /// <summary>
        /// Creates the timer only when the field is null, so the Tick handler is attached once even
        /// if this is called again; Start runs in either case.
        /// </summary>
        private void MakeDispatcherTimer(ref DispatcherTimer tmr)
        {
            if (null == tmr)
            {
                // Bound to this control's dispatcher, so DispatcherTimer_Tick runs on the UI
                // thread and can touch controls without marshalling.
                tmr = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                // 300 ms between ticks; together with the count of 21 in the tick this sets the
                // receive timeout to about 6.3 s.
                tmr.Interval = TimeSpan.FromSeconds(300.0 / 1000.0);
                tmr.Tick += new EventHandler(DispatcherTimer_Tick);
            }
            tmr.Start();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The display is redrawn every tick from ioMonitor_, whatever the state, so the grid
            // shows the last packet received even after monitoring stops. The lock keeps it from
            // reading a packet that the socket thread has only half written.
            lock (ioMonitor_)
                DisplayIOMonitor(baseIOButtonContainer_.GetNowChekedBaseId);
            // Turns states set elsewhere, often on the socket thread, into UI changes.
            // IN_ENDMONITOR and CLOSE do nothing here, so while an end request is pending the
            // timeout count is frozen.
            switch (UDPState_.state_)
            {
                case UDPState_.State.FAILED_ENDMONITOR:
                    // Re-enables the end button for a retry and returns to IN_MONITOR, so monitor
                    // packets are decoded again and the timeout count resumes from the value it
                    // had before the end request.
                    FailedEndIOMonitor(ProgressStateCode.END_IOMONITOR_ERROR);
                    UDPState_.state_ = UDPState_.State.IN_MONITOR;
                    break;

                case UDPState_.State.SUCCEEDED_ENDMONITOR:
                    // Runs before the state becomes CLOSE. It sleeps 2 s on the UI thread, so no
                    // other tick can run and see SUCCEEDED_ENDMONITOR a second time.
                    SucceededEndIOMonitor();
                    UDPState_.state_ = UDPState_.State.CLOSE;
                    break;

                case UDPState_.State.IN_MONITOR:
                    // The counter is reset by every monitor packet that passes the byte 3/4 check.
                    // With a 300 ms tick, 21 ticks with no such packet (about 6.3 s) end the
                    // session as a timeout. The state leaves IN_MONITOR before the timeout dialog,
                    // so the ticks that run under it do not time out again.
                    if (20 <= timeoutCount_++)
                    {
                        // Cleared here as well as by incoming packets, so a later start begins
                        // counting from zero.
                        timeoutCount_ = 0;
                        UDPState_.state_ = UDPState_.State.CLOSE;
                        TimeoutedInIOMonitor();
                    }
                    break;
            }
        }

        /// <summary>
        /// Closes the UDP socket and returns the buttons to the not-monitoring layout. The caller
        /// has set the state to CLOSE.
        /// </summary>
        private void TimeoutedInIOMonitor()
        {
            // デバッグ用
            Console.WriteLine("Call TimeoutedInIDMonitor()");

            // UDPがまだ開いていれば（開く前にタイムアウトで中断してそのままの場合があるため、その対策）閉じる
            if (udpClient_ != null)
            {
                udpClient_.Close();
                udpClient_ = null;
            }
            // Blocks the UI thread for 2 s after the socket is closed and before the buttons
            // change; no tick or click is handled meanwhile.
            Thread.Sleep(2000);

            // メインモニタのチェックボタンを有効化して、I/Oモニタ開始ボタン以外のボタンを無効化
            mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.IOMonitor, GlobalVar.MachineInfo.roleID);

            // 『I/Oモニタ開始』を有効化して、『I/Oモニタ終了』を無効化
            Button_StartIOMonitor.IsEnabled = true;
            // The end button is disabled too, because the session is already over and state_ is
            // CLOSE, so there is nothing left to end.
            Button_EndIOMonitor.IsEnabled = false;
            // 強制出力ボタンも無効化（送信だけのUdpClientが作られて、次の開始で受信できなくなるため）
            Button_ControlForceOut.IsEnabled = false;

            // Shows a modal timeout dialog and sets the label; the progress bar is not touched by
            // this code.
            UpdateProgressStatus(ProgressStateCode.IN_IOMONITOR_TIMEOUT);
        }

        /// <summary>
        /// Called by the tick after an end attempt failed by CRC or by timeout. Only the end button
        /// and the status line change, so monitoring carries on and the user can try ending again.
        /// </summary>
        private void FailedEndIOMonitor(ProgressStateCode stateCode)
        {
            // デバッグ用
            Console.WriteLine("Call FailedEndIOMonitor()");

            // 『I/Oモニタ終了』を有効化
            Button_EndIOMonitor.IsEnabled = true;

            UpdateProgressStatus(stateCode);
        }

        /// <summary>
        /// Called by the tick for SUCCEEDED_ENDMONITOR; the tick sets CLOSE after it returns.
        /// </summary>
        private void SucceededEndIOMonitor()
        {
            // デバッグ用
            Console.WriteLine("Call SucceededEndIOMonitor().");

            // UDPがまだ開いていれば（開く前にタイムアウトで中断してそのままの場合があるため、その対策）閉じる
            if (udpClient_ != null)
            {
                udpClient_.Close();
                udpClient_ = null;
            }
            // Blocks the UI thread 2 s between closing the socket and updating the buttons.
            Thread.Sleep(2000);

            // メインモニタのチェックボタンを有効化して、I/Oモニタ開始ボタン以外のボタンを無効化
            mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.IOMonitor, GlobalVar.MachineInfo.roleID);

            Button_StartIOMonitor.IsEnabled = true;
            Button_ControlForceOut.IsEnabled = false;
            // Forcing is switched off in the container and on the control button, but the 32
            // toggle buttons keep their checked state and colours for the next session.
            forceOutButtonContainer_.IsForcedOutputtable = false;

            // 押された状態から元に戻す
            Button_ControlForceOut.Background = new SolidColorBrush(Colors.WhiteSmoke);

            // 設定されている文字に戻す
            Button_ControlForceOut.Content = "強制出力開始";

            UpdateProgressStatus(ProgressStateCode.END_IOMONITOR_SUCCESS);
        }

        /// <summary>
        /// The Tick handler is attached only when the timer is created, so repeated end requests do
        /// not stack handlers.
        /// </summary>
        private void MakeTimeoutEndIOMonitorResponseTimer(ref DispatcherTimer tmr)
        {
            if (null == tmr)
            {
                tmr = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                // Counted from the Start below, which comes before the 1 s sleep and the end
                // command in ClickEndIOMonitorButton, so the device has about 7 s after the
                // command itself to answer.
                tmr.Interval = TimeSpan.FromSeconds(8.0);
                tmr.Tick += new EventHandler(TimeoutEndIOMonitorResponseTimer_Tick);
            }
            tmr.Start();
        }

        /// <summary>
        /// Fires 8 s after the end request if no end response has stopped the timer. It stops
        /// itself before the dialog so it fires only once per attempt.
        /// </summary>
        private void TimeoutEndIOMonitorResponseTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so that the dialog below, which is modal, is not shown again by a
            // second tick while it is open.
            timeoutEndIOMonitorResponseTimer_.Stop();

            // The state is only changed here, before the dialog, so a late end response no longer
            // counts. The matching UI changes happen on the next 300 ms tick.
            UDPState_.state_ = UDPState_.State.FAILED_ENDMONITOR;

            MessageBox.Show("『I/Oモニタ終了』の処理をタイムアウトで中断しました。\r\nデバッグユニットの接続を確認して、再度『I/Oモニタ終了』を試みてください。",
                            "エラー（タイムアウト）",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
        }

        /// <summary>
        /// Uses the two-argument ClickBaseIOButton with the button found by name, so the 64 cell
        /// labels are set, but the TextBlock_IOBit row-range labels are not written here.
        /// </summary>
        private void InitializeWindow()
        {
            // ベースアドレス 0のボタンをクリックした状態で初期化
            ClickBaseIOButton(this.FindName("Button_BaseIO_0"), 0);
        }


        /// <summary>
        /// Only CHILD and PARENT are handled; any other role value leaves every control as it is.
        /// </summary>
        private void LimitControlByRoleID(GlobalVar.MachineInfo.RoleID roleId)
        {
            switch (roleId)
            {
                // A child can watch monitoring but cannot change the base address or use the force
                // buttons.
                case GlobalVar.MachineInfo.RoleID.CHILD:
                    // ベースアドレス設定を無効化
                    Grid_AddressSetting.IsEnabled = false;

                    // 強制出力ボタンを無効化
                    Grid_ForceOutButton.IsEnabled = false;

                    //*******************************************************
                    // 処理
                    //*******************************************************
                    // 『I/Oモニタ開始』以外を無効化
                    Button_ControlForceOut.IsEnabled = false;
                    Button_EndIOMonitor.IsEnabled = false;
                    break;

                // A parent keeps the base-address and force-button grids; only the two action
                // buttons wait for a successful start.
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    // 『I/Oモニタ開始』以外を無効化
                    Button_ControlForceOut.IsEnabled = false;
                    Button_EndIOMonitor.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Binds to port 10011 only the first time, and starts receiving on the new client. A
        /// client left open by a failed start is still receiving.
        /// </summary>
        private void OpenUDPSocket()
        {
            // The null check is the only guard; both end paths set the field back to null, so the
            // next start binds port 10011 again.
            if (udpClient_ == null)
            {
                // IPEndPointクラスのオブジェクトを作成
                IPEndPoint localEP = new IPEndPoint(IPAddress.Any, 10011);

                // ローカルエンドポイントにバインドされたUdpClientを作成
                udpClient_ = new UdpClient(localEP);

                // ここで非同期的なデータの受信を開始
                udpClient_.BeginReceive(ReceiveCallback, udpClient_);
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread once per datagram. Each BeginReceive yields exactly one
        /// callback, so every path that should keep listening must call BeginReceive again before
        /// returning.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            //BeginReceiveの時に指定したオブジェクトを取得
            UdpClient uClient = (UdpClient)ar.AsyncState;

            //受信したデータと送信者の情報とを取得
            IPEndPoint remoteEP = null;
            Byte[] rcvBytes;

            try
            {
                // The sender in remoteEP is not compared with debugUnitIPv4_; packets are told
                // apart only by their length and by bytes 3 and 4.
                rcvBytes = uClient.EndReceive(ar, ref remoteEP);
            }
            catch (SocketException ex)
            {
                //何らかのエラー発生時はメッセージを表示して終了
                Console.WriteLine("受信エラー({0}/{1})", ex.Message, ex.ErrorCode);

                // 10054 is the Winsock connection-reset code; on UDP it can follow an ICMP
                // port-unreachable reply to an earlier send. Only this code re-arms the receive;
                // every other socket error returns without it, which stops receiving on this
                // client.
                if (10054 == ex.ErrorCode)
                {
                    Console.WriteLine("ErrorTrap: 10054");
                    uClient.BeginReceive(ReceiveCallback, uClient);
                }
                return;
            }
            catch (ObjectDisposedException)
            {
                //UdpClientが閉じられている時（ReceiveCallbackが終了した後でアクセスされた時）
                Console.WriteLine("UDP Socketはすでに閉じられています。");
                // Reached when the client was closed while a receive was pending, as both end
                // paths do; nothing is re-armed for the closed client.
                return;
            }

            // A packet that does not match the current state's header is ignored here but still
            // falls through to the BeginReceive at the bottom.
            switch (UDPState_.state_)
            {
                // I/Oモニタ のデータを受信したとき（データを受信し始めてから終了要求（I/Oモニタ終了）をされるまでの間）
                case UDPState_.State.IN_MONITOR:
                    // Length > 4 guards the reads of indexes 3 and 4. A monitor packet has byte 3
                    // equal to 50 and byte 4 equal to 51.
                    if (rcvBytes.Length > 4 &&
                        50 == rcvBytes[3] &&
                        51 == rcvBytes[4])
                    {
                        ReceiveIOMonitorData(ref rcvBytes);
                    }
                    break;

                // I/Oモニタ終了 のレスポンスを受信したとき（要求してからレスポンスを受信した場合とタイムアウトとの間）
                case UDPState_.State.IN_ENDMONITOR:
                    // While an end request is pending only packets with 50 and 52 are handled;
                    // monitor data arriving meanwhile is dropped and does not reset the timeout
                    // count.
                    if (rcvBytes.Length > 4 &&
                        50 == rcvBytes[3] &&
                        52 == rcvBytes[4])
                    {
                        // Stopped before the CRC check, so a response that then fails its CRC does
                        // not also produce the 8 s timeout dialog.
                        timeoutEndIOMonitorResponseTimer_.Stop();
                        ReceiveEndIOMonitorResponse(ref rcvBytes);
                        // After a successful end it returns without re-arming the receive, so
                        // nothing more is read. A response whose CRC failed returns to monitoring,
                        // so receiving goes on.
                        if (UDPState_.state_ == UDPState_.State.SUCCEEDED_ENDMONITOR)
                            return;
                    }
                    break;
            }

            // 通信が切れたり、スマホから同じ端末にむけて通信を送信すると、ハンドラは生成されるが受信を開始されないため列挙された時に受信を開始する
            // Every packet that is not a successful end response, including unrecognised ones,
            // re-arms the receive.
            uClient.BeginReceive(ReceiveCallback, uClient);
        }

        /// <summary>
        /// Runs on the receive thread and only sets state_; the tick does the UI work. The
        /// CRC-failure dialog below is shown from this thread and blocks further receiving until it
        /// is closed.
        /// </summary>
        private void ReceiveEndIOMonitorResponse(ref byte[] rcvBytes)
        {
            Console.WriteLine("I/Oモニタ終了コマンドのレスポンスを受信しました。");

            // CRCを計算できるように、先頭の'A'削除
            byte[] checkedBytes = new byte[rcvBytes.Length - 1];
            // Byte 0 is left out; CRC16_CCITT_kermit.CRCBytes over the remaining bytes, including
            // the CRC carried in the packet, must give 0 for a match.
            Array.Copy(rcvBytes, 1, checkedBytes, 0, rcvBytes.Length - 1);

            // CRCの照合
            if (CRC16_CCITT_kermit.CRCBytes(checkedBytes) != 0)
            {
                MessageBox.Show("レスポンスのCRCの照合に失敗しました。\r\n再度『I/Oモニタ終了』を試みてください。",
                                "CRC照合エラー",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);

                Console.WriteLine("CRC ERROR: ReceiveEndIOMonitorResponse()");
                // FAILED_ENDMONITOR leaves the receive armed; on its next run the tick re-enables
                // the end button and returns to IN_MONITOR.
                UDPState_.state_ = UDPState_.State.FAILED_ENDMONITOR;

                return;
            }

            Console.WriteLine("I/Oモニタ終了コマンドのレスポンスのCRC照合に成功しました。");
            // I/Oモニタ終了が成功したとして扱う
            UDPState_.state_ = UDPState_.State.SUCCEEDED_ENDMONITOR;
        }

        /// <summary>
        /// Resets the timeout count before the CRC check, so a packet with the right header but a
        /// bad CRC still keeps the session from timing out.
        /// </summary>
        private void ReceiveIOMonitorData(ref byte[] rcvBytes)
        {
            // タイムアウトするまでのカウンタのリセット
            timeoutCount_ = 0;

            // CRCを計算できるように、先頭の'A'削除
            byte[] checkedBytes = new byte[rcvBytes.Length - 1];
            // Copy of everything after byte 0; the original rcvBytes is kept for decoding because
            // the data indexes below count from the start of the full packet.
            Array.Copy(rcvBytes, 1, checkedBytes, 0, rcvBytes.Length - 1);

            // CRCの照合
            if (CRC16_CCITT_kermit.CRCBytes(checkedBytes) != 0)
            {
                Console.WriteLine("CRC ERROR: ReceiveIOMonitorData()");
                // A bad CRC leaves the previous map unchanged, so the display keeps showing the
                // last good packet.
                return;
            }

            // 表示のタイマーが書きかけのアドレスを読まないように、ロックして書き換える
            lock (ioMonitor_)
            {
                // アドレスを最初にRefreshする
                ioMonitor_.RefreshAddress();

                // 受信データから、応答データを取得しIOアドレスマップに、受信データを取得する
                for (int i = 11; i < rcvBytes.Length - 2; ++i)
                {
                    // Data runs from index 11 to the byte before the last two; packet byte 11 + n
                    // covers addresses 8n to 8n + 7. Zero bytes are skipped because RefreshAddress
                    // has already cleared every address. For example, rcvBytes[13] = 0x05 gives n
                    // = 2 and turns on addresses 16 and 18.
                    if (0 != rcvBytes[i])
                    {
                        UpdateIOMonitor(rcvBytes[i], i);
                    }
                }
            }
        }

        /// <summary>
        /// Called by the tick on the UI thread inside the ioMonitor_ lock. baseId comes from the
        /// selected page, 0 to 448 in steps of 64, so baseId + 63 stays within the 512 addresses.
        /// </summary>
        private void DisplayIOMonitor(int baseId)
        {
            // Border_xxxの色を更新する（白：OFF、黄緑：ON）
            for (int i = 0; i < 64; ++i)
            {
                // Elements are found by building their names from the index, so the cells must be
                // named Border_IOState0 to Border_IOState63.
                Border border = (Border)this.FindName("Border_IOState" + i);
                if (ioMonitor_.address_[baseId + i].IsON)
                {
                    border.Background = new SolidColorBrush(Colors.LightGreen);
                    continue;
                }
                // else
                border.Background = new SolidColorBrush(Colors.White);
            }

            // Bit情報を表示する
            int hexNum = 0;
            // Four rows of 16 addresses; bit j of a row's value is address baseId + i + j, so the
            // lowest address is the least significant bit. For example, on base 64 with addresses
            // 64 and 67 on, row 0 gets 1 + 8 = 9 and shows 0x0009.
            for (int i = 0; i < 64; i += 16)
            {
                int valOfHex = 0; // Address.IsON == true のときadd
                int j;
                for (j = 0; j < 16; ++j)
                {
                    if (ioMonitor_.address_[baseId + j + i].IsON)
                    {
                        valOfHex += (int)Math.Pow(2, j);
                    }
                }
                TextBlock textHex = (TextBlock)this.FindName("TextBlock_IOBitHex" + hexNum);
                // X4 pads to four uppercase hex digits, enough for a 16-bit row (at most 0xFFFF).
                textHex.Text = "0x" + valOfHex.ToString("X4");

                ++hexNum;
            }
        }

        /// <summary>
        /// d is the index in the packet; n = d - 11 is the data byte number, and bit j of val maps
        /// to address n * 8 + j. It only sets bits and never clears them, relying on RefreshAddress
        /// having cleared the map just before the loop.
        /// </summary>
        private void UpdateIOMonitor(byte val, int d)
        {
            byte[] baseByte = { 0x01, 0x02, 0x04, 0x08,
                                0x10, 0x20, 0x40, 0x80     };
            int n = d - 11; 

            for (int j = 0; j < 8; ++j)
            {
                int index = n * 8 + j;
                // Addresses at 512 or above come from data byte 64 onward, that is packet index 75
                // or later, and are skipped instead of written out of range.
                if (index < 0 || index >= ioMonitor_.address_.Length)
                {
                    continue;
                }
                if ((val & baseByte[j]) != 0)
                {
                    ioMonitor_.address_[index].IsON = true;
                }
            }
        }

        /// <summary>
        /// Encoding.ASCII turns any character above 0x7F into '?' before sending.
        /// </summary>
        private void UDPTxData(string txData)
        {
            // 文字列をバイト型配列に変換
            Byte[] sendBytes = Encoding.ASCII.GetBytes(txData);

            // A client made here is unbound, gets a system-chosen local port on its first send,
            // and has no receive running.
            if (udpClient_ == null)
            {
                udpClient_ = new UdpClient();
            }

            // The call returns at once; SendCallback only logs errors, so a failed send changes no
            // state and the caller is not told.
            udpClient_.BeginSend(sendBytes, sendBytes.Length, debugUnitIPv4_, 10020, SendCallback, udpClient_);
        }

        /// <summary>
        /// Same send path for commands that are already bytes; which overload runs depends on the
        /// type SendCommand returns.
        /// </summary>
        private void UDPTxData(byte[] sendBytes)
        {
            if (udpClient_ == null)
            {
                udpClient_ = new UdpClient();
            }

            udpClient_.BeginSend(sendBytes, sendBytes.Length, debugUnitIPv4_, 10020, SendCallback, udpClient_);
        }

        /// <summary>
        /// Runs on a thread-pool thread once the send completes; EndSend is needed to finish the
        /// asynchronous operation.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            //BeginSendの時に指定したオブジェクトを取得
            UdpClient uClient = (UdpClient)ar.AsyncState;

            try
            {
                //送信が完了
                uClient.EndSend(ar);
            }
            catch (SocketException ex)
            {
                //何らかのエラー発生時はエラーの理由を表示
                Console.WriteLine("送信エラー({0}/{1})", ex.Message, ex.ErrorCode);
            }
            catch (ObjectDisposedException)
            {
                //すでに閉じている時
                Console.WriteLine("Socketは閉じられています。");
            }
        }


        /// <summary>
        /// Has no body, so clicking a control wired to it does nothing.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Each of the four base-address switches passes its weight; the base address is the sum of
        /// the switches that are on.
        /// </summary>
        private void Button_Address32_Click(object sender, RoutedEventArgs e)
        {
            ClickButtonAddress(sender, e, 32);
        }

        private void Button_Address64_Click(object sender, RoutedEventArgs e)
        {
            ClickButtonAddress(sender, e, 64);
        }

        private void Button_Address128_Click(object sender, RoutedEventArgs e)
        {
            ClickButtonAddress(sender, e, 128);
        }

        private void Button_Address256_Click(object sender, RoutedEventArgs e)
        {
            ClickButtonAddress(sender, e, 256);
        }

        /// <summary>
        /// While state_ is anything but CLOSE, a release of forced output is sent first, and the
        /// force toggles are cleared at the end, so forced bits never carry over to a new base
        /// address. IsForcedOutputtable is left as it is.
        /// </summary>
        private void ClickButtonAddress(object sender, RoutedEventArgs e, int num)
        {
            //*******************************************************
            // 処理
            //*******************************************************
            // モニタ中であれば
            if (UDPState_.state_ != UDPState_.State.CLOSE)
            {
                // 強制出力を解除
                UDPTxData(SendCommand.ReleaseForceOutData());
            }

            //*******************************************************
            // 変化
            //*******************************************************
            // ボタンが押されたかを判定、それに合わせて色および baseAdress更新
            Button button = (Button)sender;
            // Toggles the switch and adds or subtracts its weight. For example, with 32 on,
            // clicking 128 makes the base 160, and clicking 32 again makes it 128. The base ranges
            // from 0 to 480.
            if (forceOutButtonContainer_.addressSetting_.address_[num].IsChecked)
            {
                forceOutButtonContainer_.addressSetting_.UpdateBaseAddress(num, false);
                button.Background = new SolidColorBrush(Colors.WhiteSmoke);
            }
            else
            {
                forceOutButtonContainer_.addressSetting_.UpdateBaseAddress(num, true);
                button.Background = new SolidColorBrush(Colors.LightGreen);
            }

            // 各種ヘッダを更新
            UpdateGroupBoxBaseAddress();

            // 強制出力ボタンを全て通常色にして、ForceBitにしていた値を初期化する
            ForceOutAllClear();
        }

        // GroupBoxのヘッダに現在の先頭アドレスを表示する
        private void UpdateGroupBoxBaseAddress()
        {
            // Reads the base from the container, so it must run after UpdateBaseAddress has
            // changed it.
            GroupBox_BaseAddress.Header = "先頭アドレス（=" + forceOutButtonContainer_.addressSetting_.GetBaseAddress + "）"; 
        }

        /// <summary>
        /// Each of the eight page buttons passes the first address of its 64-address page.
        /// </summary>
        private void Button_BaseIO_0_Click(object sender, RoutedEventArgs e)
        {
            ClickBaseIOButton(sender, e, 0);
        }

        private void Button_BaseIO_64_Click(object sender, RoutedEventArgs e)
        {
            ClickBaseIOButton(sender, e, 64);
        }

        private void Button_BaseIO_128_Click(object sender, RoutedEventArgs e)
        {
            ClickBaseIOButton(sender, e, 128);
        }

        private void Button_BaseIO_192_Click(object sender, RoutedEventArgs e)
        {
            ClickBaseIOButton(sender, e, 192);
        }

        private void Button_BaseIO_256_Click(object sender, RoutedEventArgs e)
        {
            ClickBaseIOButton(sender, e, 256);
        }

        private void Button_BaseIO_320_Click(object sender, RoutedEventArgs e)
        {
            ClickBaseIOButton(sender, e, 320);
        }

        private void Button_BaseIO_384_Click(object sender, RoutedEventArgs e)
        {
            ClickBaseIOButton(sender, e, 384);
        }

        private void Button_BaseIO_448_Click(object sender, RoutedEventArgs e)
        {
            ClickBaseIOButton(sender, e, 448);
        }

        /// <summary>
        /// Clicking the page already shown returns at once, so a page cannot be deselected and
        /// exactly one stays checked after the first selection.
        /// </summary>
        private void ClickBaseIOButton(object sender, RoutedEventArgs e, int baseId)
        {
            // ボタンが押されたかを判定、それに合わせて色および checkedを更新
            Button button = (Button)sender;
            if (baseIOButtonContainer_.baseIOButton_[baseId].IsChecked)
            {
                return;
            }

            // Must list the same eight keys that BaseIOButtonContainer creates, since each entry
            // is looked up in its dictionary.
            int[] idList = { 0, 64, 128, 192, 256, 320, 384, 448 };
            for (int i = 0; i < idList.Length; ++i)
            {
                if (idList[i] == baseId)
                {
                    baseIOButtonContainer_.baseIOButton_[baseId].IsChecked = true;
                    button.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    baseIOButtonContainer_.baseIOButton_[idList[i]].IsChecked = false;
                    // The clicked button comes from sender; the others are found by name, so they
                    // must be named Button_BaseIO_ followed by their base.
                    Button falseButton = (Button)this.FindName("Button_BaseIO_" + idList[i]);
                    falseButton.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }

            // ボタンのテキストおよびBit情報を更新する
            for (int i = 0; i < 64; ++i)
            {
                TextBlock text = (TextBlock)this.FindName("TextBlock_IOState" + i);
                // Relabels the 64 cells with their absolute addresses; their colours follow from
                // the new page on the next tick.
                text.Text = (baseId + i).ToString();
            }

            // Each row shows its first (A) and last (B) address. For base 128, row 2 reads 160 to
            // 175.
            TextBlock_IOBit0A.Text = (baseId).ToString();
            TextBlock_IOBit1A.Text = (baseId + 16 * 1).ToString();
            TextBlock_IOBit2A.Text = (baseId + 16 * 2).ToString();
            TextBlock_IOBit3A.Text = (baseId + 16 * 3).ToString();
            TextBlock_IOBit0B.Text = (baseId + 16 - 1).ToString();
            TextBlock_IOBit1B.Text = (baseId + 16 - 1 + 16 * 1).ToString();
            TextBlock_IOBit2B.Text = (baseId + 16 - 1 + 16 * 2).ToString();
            TextBlock_IOBit3B.Text = (baseId + 16 - 1 + 16 * 3).ToString();
        }

        /// <summary>
        /// Same as the three-argument form except that the row-range labels are not updated;
        /// InitializeWindow uses it with the button found by name as sender.
        /// </summary>
        private void ClickBaseIOButton(object sender, int baseId)
        {
            // ボタンが押されたかを判定、それに合わせて色および checkedを更新
            Button button = (Button)sender;
            if (baseIOButtonContainer_.baseIOButton_[baseId].IsChecked)
            {
                return;
            }

            int[] idList = { 0, 64, 128, 192, 256, 320, 384, 448 };
            for (int i = 0; i < idList.Length; ++i)
            {
                if (idList[i] == baseId)
                {
                    baseIOButtonContainer_.baseIOButton_[baseId].IsChecked = true;
                    button.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    baseIOButtonContainer_.baseIOButton_[idList[i]].IsChecked = false;
                    Button falseButton = (Button)this.FindName("Button_BaseIO_" + idList[i]);
                    falseButton.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }

            // ボタンのテキストを更新する
            for (int i = 0; i < 64; ++i)
            {
                TextBlock text = (TextBlock)this.FindName("TextBlock_IOState" + i);
                text.Text = (baseId + i).ToString();
            }
        }

        /// <summary>
        /// Each of the 32 force buttons passes its bit number, 0 to 31.
        /// </summary>
        private void Button_ForceOut0_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 0);
        }

        private void Button_ForceOut1_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 1);
        }

        private void Button_ForceOut2_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 2);
        }

        private void Button_ForceOut3_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 3);
        }

        private void Button_ForceOut4_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 4);
        }

        private void Button_ForceOut5_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 5);
        }

        private void Button_ForceOut6_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 6);
        }

        private void Button_ForceOut7_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 7);
        }

        private void Button_ForceOut8_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 8);
        }

        private void Button_ForceOut9_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 9);
        }

        private void Button_ForceOut10_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 10);
        }

        private void Button_ForceOut11_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 11);
        }

        private void Button_ForceOut12_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 12);
        }

        private void Button_ForceOut13_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 13);
        }

        private void Button_ForceOut14_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 14);
        }

        private void Button_ForceOut15_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 15);
        }

        private void Button_ForceOut16_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 16);
        }

        private void Button_ForceOut17_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 17);
        }

        private void Button_ForceOut18_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 18);
        }

        private void Button_ForceOut19_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 19);
        }

        private void Button_ForceOut20_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 20);
        }

        private void Button_ForceOut21_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 21);
        }

        private void Button_ForceOut22_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 22);
        }

        private void Button_ForceOut23_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 23);
        }

        private void Button_ForceOut24_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 24);
        }

        private void Button_ForceOut25_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 25);
        }

        private void Button_ForceOut26_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 26);
        }

        private void Button_ForceOut27_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 27);
        }

        private void Button_ForceOut28_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 28);
        }

        private void Button_ForceOut29_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 29);
        }

        private void Button_ForceOut30_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 30);
        }

        private void Button_ForceOut31_Click(object sender, RoutedEventArgs e)
        {
            ClickForceOut(sender, e, 31);
        }

        /// <summary>
        /// Toggles one bit: on shows DeepPink, off shows WhiteSmoke. Nothing is sent unless forcing
        /// is switched on and a UDP client exists.
        /// </summary>
        private void ClickForceOut(object sender, RoutedEventArgs e, int id)
        {
            Button button = (Button)sender;
            // ボタンが押されたかを判定、それに合わせて色および checkedを更新
            if (forceOutButtonContainer_.forceOutButton_[id].IsChecked)
            {
                forceOutButtonContainer_.UpdateForceOutButton(id, false);
                button.Background = new SolidColorBrush(Colors.WhiteSmoke);
            }
            else
            {
                forceOutButtonContainer_.UpdateForceOutButton(id, true);
                button.Background = new SolidColorBrush(Colors.DeepPink);
            }

            // 強制出力したい状態ならUDP送信する。
            // 上記の条件のみだと、『強制出力』を押していない状態で『強制出力開始』を押したときにUDP送信した後、
            // レスポンスで受け取ったデータが上書きされて強制出力が実行できない。
            if (forceOutButtonContainer_.IsForcedOutputtable && udpClient_ != null)
            {
                // 強制出力データを作成
                byte[] forceData = new byte[4];
                // Rebuilt from all 32 toggles, so each packet carries the whole set at the current
                // base address, not just the changed bit.
                MakeForceData(ref forceData);

                UDPTxData(SendCommand.ForceOutData(forceOutButtonContainer_.addressSetting_.GetBaseAddress, forceData));
            }
        }

        // 強制出力ボタンの状態から、強制出力データ（4バイト）を作成する
        private void MakeForceData(ref byte[] fData)
        {
            // fData must start zeroed because bits are added, not ORed; every caller passes a new
            // array. Byte k holds buttons 8k to 8k + 7 with the lowest button in bit 0. For
            // example, buttons 0, 3 and 9 on give 0x09, 0x02, 0x00, 0x00.
            for (int fD = 0; fD < fData.Length; ++fD)
            {
                switch (fD)
                {
                    case 0:
                        for (int j = 0; j < 8; ++j)
                        {
                            if (forceOutButtonContainer_.forceOutButton_[j].IsChecked)
                            {
                                // Math.Pow returns a double; the largest value, 2^7 = 128, still
                                // fits in a byte.
                                fData[fD] += (byte)Math.Pow(2, j);
                            }
                        }
                        break;
                    case 1:
                        for (int j = 8; j < 16; ++j)
                        {
                            if (forceOutButtonContainer_.forceOutButton_[j].IsChecked)
                            {
                                fData[fD] += (byte)Math.Pow(2, (j - 8));
                            }
                        }
                        break;
                    case 2:
                        for (int j = 16; j < 24; ++j)
                        {
                            if (forceOutButtonContainer_.forceOutButton_[j].IsChecked)
                            {
                                fData[fD] += (byte)Math.Pow(2, (j - 16));
                            }
                        }
                        break;
                    case 3:
                        for (int j = 24; j < 32; ++j)
                        {
                            if (forceOutButtonContainer_.forceOutButton_[j].IsChecked)
                            {
                                fData[fD] += (byte)Math.Pow(2, (j - 24));
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Only checked buttons are cleared, so UpdateForceOutButton removes each bit exactly once
        /// and forceOutBytes_ returns to zero.
        /// </summary>
        private void ForceOutAllClear()
        {
            // Sends nothing itself; ClickButtonAddress sends the release before calling this.
            for (int i = 0; i < 32; ++i)
            {
                if (forceOutButtonContainer_.forceOutButton_[i].IsChecked)
                {
                    // falseになったよ
                    forceOutButtonContainer_.UpdateForceOutButton(i, false);
                    // 色もなおしてね
                    Button button = (Button)this.FindName("Button_ForceOut" + i);
                    button.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }
        }

        /// <summary>
        /// The whole start sequence runs on the UI thread, so the window is blocked through its
        /// sleeps and the TCP exchange; UpdateProgressStatus pushes repaints between steps.
        /// </summary>
        private void Button_StartIOMonitor_Click(object sender, RoutedEventArgs e)
        {
            // メインモニタのチェックボタンを無効化
            mainWindow_.DisableClickOfLeftSideMenu();

            // 開始ボタン押下以降は再度押せないように押下前に無効化
            Button_StartIOMonitor.IsEnabled = false;

            // Opened before the exchange, so a failed start leaves the client bound and receiving
            // while state_ keeps its previous value.
            OpenUDPSocket();

            // 『I/Oモニタ開始』失敗
            if (!StartIOMonitorOrFalse(GlobalVar.MachineInfo.roleID))
            {
                // FailedStartIOMonitor has already restored the menu, the start button and the
                // status line.
                return;
            }

            // 『I/Oモニタ開始』成功
            SucceededStartIOMonitor(GlobalVar.MachineInfo.roleID);
        }

        /// <summary>
        /// INITIAL sets the scale to 0..10. Each step code sets a fixed value, while success and
        /// error codes hide the bar instead; CHECK_CRC and CHECK_RES_POSITIVE both use 8. The
        /// Invoke at the end runs at Background priority, below rendering, so pending layout and
        /// paint work is done before it returns.
        /// </summary>
        private void UpdateProgressStatus(ProgressStateCode stateCode)
        {
            switch (stateCode)
            {
                case ProgressStateCode.INITIAL:
                    ProgressBar_Status.Minimum = 0;
                    ProgressBar_Status.Maximum = 10;
                    ProgressBar_Status.Value = 0;
                    ProgressBar_Status.Visibility = Visibility.Visible;
                    // Clears the label; every later code resets weight and colour as well, because
                    // a previous success leaves them bold and green.
                    Label_Status.Content = "";
                    break;

                case ProgressStateCode.CLOSE:
                    ProgressBar_Status.Minimum = 0;
                    ProgressBar_Status.Maximum = 10;
                    ProgressBar_Status.Value = 0;
                    // Hides the bar but leaves the label text unchanged.
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    break;

                #region I/Oモニタ開始処理シーケンス
                case ProgressStateCode.START_IOMONITOR_GET_IPADDRESS:
                    ProgressBar_Status.Value = 1;
                    Label_Status.Content = "IPアドレスを取得しています";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_SEND_END_IOMONITOR:
                    ProgressBar_Status.Value = 2;
                    Label_Status.Content = "I/Oモニタ終了中";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_BEFORE_CONNECT:
                    ProgressBar_Status.Value = 3;
                    Label_Status.Content = "I/Oモニタ開始準備中です";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_CONNECT:
                    ProgressBar_Status.Value = 4;
                    Label_Status.Content = "デバッグユニットに接続しています";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_SEND_START_IOMONITOR:
                    ProgressBar_Status.Value = 5;
                    Label_Status.Content = "I/Oモニタ開始処理中です(1)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_WAIT_RESPONSE:
                    ProgressBar_Status.Value = 6;
                    Label_Status.Content = "I/Oモニタ開始処理中です(2)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_CLOSE_SOCKET:
                    ProgressBar_Status.Value = 7;
                    Label_Status.Content = "I/Oモニタ開始処理中です(3)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_CHECK_CRC:
                    ProgressBar_Status.Value = 8;
                    Label_Status.Content = "I/Oモニタ開始処理中です(4)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_CHECK_RES_POSITIVE:
                    ProgressBar_Status.Value = 8;
                    Label_Status.Content = "I/Oモニタ開始処理中です(5)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_CHECK_ID:
                    ProgressBar_Status.Value = 9;
                    Label_Status.Content = "I/Oモニタ開始処理中です(6)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_SUCCESS:
                    // Success and error codes hide the bar and leave its value at the last step
                    // reached.
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    Label_Status.Content = "I/Oモニタ中";
                    Label_Status.FontWeight = FontWeights.Bold;
                    Label_Status.Foreground = Brushes.Green;
                    break;

                case ProgressStateCode.START_IOMONITOR_ERROR_BEFORE_CONNECT:
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    Label_Status.Content = "IPアドレスの取得に失敗しました";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_ERROR_CONNECT:
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    Label_Status.Content = "接続に失敗しました";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_ERROR_CHECK_CRC:
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    Label_Status.Content = "CRCの照合に失敗しました";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_ERROR_CHECK_RES_POSITIVE:
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    Label_Status.Content = "接続に失敗しました";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.START_IOMONITOR_ERROR_CHECK_ID:
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    Label_Status.Content = "参加権限がありません。再度『参加する』からやり直してください";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;
                #endregion

                #region I/Oモニタ終了処理シーケンス
                case ProgressStateCode.END_IOMONITOR_STATE0:
                    ProgressBar_Status.Value = 1;
                    Label_Status.Content = "I/Oモニタを終了します";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.END_IOMONITOR_STATE1:
                    ProgressBar_Status.Value = 2;
                    Label_Status.Content = "I/Oモニタ終了処理中です(1)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.END_IOMONITOR_STATE2:
                    ProgressBar_Status.Value = 3;
                    Label_Status.Content = "I/Oモニタ終了処理中です(2)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.END_IOMONITOR_STATE3:
                    ProgressBar_Status.Value = 9;
                    Label_Status.Content = "I/Oモニタ終了処理中です(3)";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.END_IOMONITOR_SUCCESS:
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    Label_Status.Content = "I/Oモニタを終了しました";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;

                case ProgressStateCode.END_IOMONITOR_ERROR:
                    ProgressBar_Status.Visibility = Visibility.Hidden;
                    Label_Status.Content = "I/Oモニタの終了に失敗しました";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;
                #endregion

                #region I/Oモニタ中処理シーケンス
                // Modal: the label changes only after the user closes the dialog.
                case ProgressStateCode.IN_IOMONITOR_TIMEOUT:
                    MessageBox.Show("タイムアウトしました。",
                                    "受信タイムアウト",
                                    MessageBoxButton.OK);
                    Label_Status.Content = "タイムアウトしました";
                    Label_Status.FontWeight = FontWeights.Normal;
                    Label_Status.Foreground = Brushes.Black;
                    break;
                #endregion
            }

            // ProgressBarなど視覚的な部品に描写させる（ボタン、ダイアログには適用されない）
            this.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns true only when every step passed; for a child it returns true without any
        /// exchange. Every failure path calls FailedStartIOMonitor before returning false.
        /// </summary>
        private bool StartIOMonitorOrFalse(GlobalVar.MachineInfo.RoleID roleId)
        {
            UpdateProgressStatus(ProgressStateCode.INITIAL);
            // BEGIN has no case in UpdateProgressStatus, so this call only repaints.
            UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_BEGIN);

            /**************************************
            * 親機の場合：
            ***************************************/
            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    //*******************************************************
                    // 処理：デフォルトゲートウェイのIPアドレスを取得
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_GET_IPADDRESS);

                    debugUnitIPv4_ = Helper.GetDefaultGatewayIPAddress();

                    //*******************************************************
                    // 処理：I/Oモニタ終了
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_SEND_END_IOMONITOR);

                    // Sent over UDP before the TCP start, followed by a 2 s wait on the UI thread.
                    UDPTxData(SendCommand.EndIOMonitor());
                    Thread.Sleep(2000);

                    //*******************************************************
                    // 処理：I/Oモニタ開始準備
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_BEFORE_CONNECT);

                    // Both are filled in through ref by ConnectToDebugUnitOrFalse and later passed
                    // to CloseSocketInTCP.
                    TcpClient tcpClient = null;
                    NetworkStream networkStream = null;
                    switch (debugUnitIPv4_)
                    {
                        case "":
                            Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");
                            MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。",
                                "IPアドレスの取得エラー",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            FailedStartIOMonitor(ProgressStateCode.START_IOMONITOR_ERROR_BEFORE_CONNECT);
                            return false;
                    }

                    //*******************************************************
                    // 処理：デバッグユニットに接続
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_CONNECT);

                    // On a failed connect the method returns without calling CloseSocketInTCP.
                    if (!Helper.ConnectToDebugUnitOrFalse(ref tcpClient, ref networkStream, debugUnitIPv4_))
                    {
                        FailedStartIOMonitor(ProgressStateCode.START_IOMONITOR_ERROR_CONNECT);
                        return false;
                    }

                    //*******************************************************
                    // 処理：I/Oモニタ開始
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_SEND_START_IOMONITOR);

                    SendCommand.StartIOMonitor(ref networkStream);

                    //*******************************************************
                    // 処理：最大256バイトまで受信可能として待機
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_WAIT_RESPONSE);

                    // Fixed 256-byte buffer; the reply is read into it, and the three Helper
                    // checks below all work on that same array.
                    byte[] rcvBytes_8000 = new byte[256];
                    Helper.ReceiveResponseInTCP(ref networkStream, ref rcvBytes_8000);

                    //*******************************************************
                    // 処理：ソケットを閉じる
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_CLOSE_SOCKET);

                    // TCP carries only the start command and its reply; the socket is closed
                    // before the reply is checked, so the failures below need no socket cleanup.
                    Helper.CloseSocketInTCP(ref tcpClient, ref networkStream);

                    //*******************************************************
                    // 処理：CRCチェック
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_CHECK_CRC);

                    if (!Helper.IsCRCMatched(ref rcvBytes_8000))
                    {
                        MessageBox.Show("CRCの照合に失敗しました。\r\n再度『I/Oモニタ開始』を試みてください。",
                                        "CRC照合エラー",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        FailedStartIOMonitor(ProgressStateCode.START_IOMONITOR_ERROR_CHECK_CRC);
                        return false;
                    }

                    //*******************************************************
                    // 処理：レスポンスステータスチェック
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_CHECK_RES_POSITIVE);

                    // IsResponsePositive returns an int where 0 means positive; any other value
                    // fails with only a status message and no dialog.
                    if (Helper.IsResponsePositive(ref rcvBytes_8000) != 0)
                    {
                        FailedStartIOMonitor(ProgressStateCode.START_IOMONITOR_ERROR_CHECK_RES_POSITIVE);
                        return false;
                    }

                    //*******************************************************
                    // 処理：コマンドIDのチェック
                    //*******************************************************
                    UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_CHECK_ID);

                    if (!Helper.IsCommandIDMatched(ref rcvBytes_8000))
                    {
                        MessageBox.Show("操作権限がありません。\r\n再度『参加する』からやり直してください。",
                                        "操作権限エラー",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        FailedStartIOMonitor(ProgressStateCode.START_IOMONITOR_ERROR_CHECK_ID);
                        return false;
                    }
                    // The command ID check is the last step; the parent case falls out of the
                    // switch with every check passed and returns true.
                    break;
            }
            /**************************************
            * 子機の場合
            ***************************************/
            // 処理なし
            return true;
        }

        /// <summary>
        /// Restores the left menu and the start button; the end and force buttons are left as they
        /// were.
        /// </summary>
        private void FailedStartIOMonitor(ProgressStateCode stateCode)
        {
            // デバッグ用
            Console.WriteLine("Call FailedStartIOMonitor().");

            // I/Oモニタ開始が失敗したため、ClientWindowのチェックボタンを有効化して、I/Oモニタ開始ボタン以外のボタンを無効化
            mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.IOMonitor, GlobalVar.MachineInfo.roleID);

            // 失敗したら__『I/Oモニタ開始』__を有効化
            Button_StartIOMonitor.IsEnabled = true;

            UpdateProgressStatus(stateCode);
        }

        /// <summary>
        /// Only the parent gets the force-output button. IN_MONITOR is set before the buttons
        /// change; from then on the tick counts towards the timeout and matching packets are drawn.
        /// </summary>
        private void SucceededStartIOMonitor(GlobalVar.MachineInfo.RoleID roleId)
        {
            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    Button_ControlForceOut.IsEnabled = true;
                    break;

                case GlobalVar.MachineInfo.RoleID.CHILD:
                    break;
            }

            // モニタ中状態へ
            UDPState_.state_ = UDPState_.State.IN_MONITOR;

            // 開始処理成功を受けて、開始ボタンを無効化し、終了ボタンを有効化
            Button_StartIOMonitor.IsEnabled = false;
            Button_EndIOMonitor.IsEnabled = true;

            // The success status hides the progress bar and shows a bold green label.
            UpdateProgressStatus(ProgressStateCode.START_IOMONITOR_SUCCESS);
        }

        /// <summary>
        /// Binds a separate raw UDP socket to port 8000 and starts one asynchronous receive.
        /// RemoteEndPoint uses IPAddress.Any, so any sender is accepted. Each completed receive
        /// calls back into this method, which creates and binds a new socket.
        /// </summary>
        private void ListenMessage()
        {
            //サーバー側のエンドポイントを作成
            System.Net.IPEndPoint localEP
                = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 8000); //受信側

            //送信側のエンドポイントを作成
            //送信側の IPアドレスとポート番号でIPEndPointを指定する
            EndPoint ep = new IPEndPoint(IPAddress.Any, 10020); // 送信側

            //UDPによる通信に必要なソケットを作成
            Socket sock
                = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

            //ソケットにエンドポイントを割り当てる
            sock.Bind(localEP);  // 受信側

            //非同期受信のタスクを作成して、実行する。
            System.Net.Sockets.SocketAsyncEventArgs args 
                = new System.Net.Sockets.SocketAsyncEventArgs();
            args.RemoteEndPoint = ep;              // 送信側
            args.SetBuffer(0, 1024);
            args.Completed += new
                EventHandler<System.Net.Sockets.SocketAsyncEventArgs>(OnReceiveCompleted);
            sock.ReceiveFromAsync(args);
        }

        /// <summary>
        /// Logs the buffer decoded as UTF-8, then calls ListenMessage to receive again.
        /// </summary>
        private void OnReceiveCompleted(object sender, System.Net.Sockets.SocketAsyncEventArgs e)
        {
            //パケットの受信したデータを表示
            string data = Encoding.UTF8.GetString(e.Buffer);

            Console.WriteLine(
                "OnReceiveCompleted Data:{0}", data);

            //受信を再開
            ListenMessage();
        }

        /// <summary>
        /// Toggles forcing. Switching on sends the current 32 toggles at the current base;
        /// switching off sends a release. IsForcedOutputtable is changed before sending, so later
        /// ClickForceOut calls see the new mode.
        /// </summary>
        private void Button_ControlForceOut_Click(object sender, RoutedEventArgs e)
        {
            //*******************************************************
            // 処理
            //*******************************************************
            // 強制出力を開始していない状態なら開始し、開始している状態なら終了する
            if (!forceOutButtonContainer_.IsForcedOutputtable)
            {
                //*******************************************************
                // 変化
                //*******************************************************
                forceOutButtonContainer_.IsForcedOutputtable = true;

                //*******************************************************
                // 処理
                //*******************************************************
                // 強制出力データを作成
                byte[] forceData = new byte[4];
                MakeForceData(ref forceData);

                // Sent once, at the moment forcing is switched on; after this, each toggle click
                // sends the full set again.
                UDPTxData(SendCommand.ForceOutData(forceOutButtonContainer_.addressSetting_.GetBaseAddress, forceData));

                //*******************************************************
                // 変化
                //*******************************************************
                // 色の変化
                Button_ControlForceOut.Background = new SolidColorBrush(Colors.LightGreen);

                // 文字の変化
                Button_ControlForceOut.Content = "強制出力終了";

            }
            else
            {
                //*******************************************************
                // 変化
                //*******************************************************
                forceOutButtonContainer_.IsForcedOutputtable = false;

                //*******************************************************
                // 処理
                //*******************************************************
                UDPTxData(SendCommand.ReleaseForceOutData());

                //*******************************************************
                // 変化
                //*******************************************************
                // 色の変化
                Button_ControlForceOut.Background = new SolidColorBrush(Colors.WhiteSmoke);
                
                // 文字の変化
                Button_ControlForceOut.Content = "強制出力開始";
            }
        }

        /// <summary>
        /// Disabled before the request; only FailedEndIOMonitor enables it again, while the success
        /// path leaves it disabled.
        /// </summary>
        private void Button_EndIOMonitor_Click(object sender, RoutedEventArgs e)
        {
            Button_EndIOMonitor.IsEnabled = false;

            ClickEndIOMonitorButton(GlobalVar.MachineInfo.roleID);
        }

        /// <summary>
        /// For the parent the outcome is decided later: this method returns after sending, and
        /// either the receive callback or the 8 s timer sets state_ for the tick to act on.
        /// </summary>
        private void ClickEndIOMonitorButton(GlobalVar.MachineInfo.RoleID roleId)
        {
            UpdateProgressStatus(ProgressStateCode.INITIAL);
            UpdateProgressStatus(ProgressStateCode.END_IOMONITOR_STATE0);

            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    // IN_ENDMONITOR is set before anything is sent, so a reply that arrives
                    // quickly is already checked as an end response.
                    UpdateProgressStatus(ProgressStateCode.END_IOMONITOR_STATE1);

                    //*******************************************************
                    // 変化
                    //*******************************************************
                    // 依然としてこのIOMonitorControllerで受信し続けている可能性はあるが、その場合WindowのログにI/Oモニタ終了後、
                    // データが更新され続ける状態になる。
                    UDPState_.state_ = UDPState_.State.IN_ENDMONITOR;

                    // 接続がタイムアウトするとき用の終了準備タイマー生成
                    MakeTimeoutEndIOMonitorResponseTimer(ref timeoutEndIOMonitorResponseTimer_);

                    UpdateProgressStatus(ProgressStateCode.END_IOMONITOR_STATE2);

                    //*******************************************************
                    // 処理
                    //*******************************************************
                    // 強制出力を解除
                    UDPTxData(SendCommand.ReleaseForceOutData());

                    // Blocks the UI thread 1 s between the release and the end command.
                    Thread.Sleep(1000);

                    UpdateProgressStatus(ProgressStateCode.END_IOMONITOR_STATE3);

                    // 最高８秒待機	デバッグユニットとの通信 or デバッグユニットの暴走により 『I/Oモニタ終了』のレスポンスが返ってこないことも考慮しないとならない。
                    // 上記待機中に、デバッグユニットから返事が来たら、待機せずに次に進める

                    //*******************************************************
                    // 処理
                    //*******************************************************
                    UDPTxData(SendCommand.EndIOMonitor());

                    break;

                case GlobalVar.MachineInfo.RoleID.CHILD:
                    // A child has no exchange; the next tick runs SucceededEndIOMonitor and sets
                    // CLOSE.
                    UDPState_.state_ = UDPState_.State.SUCCEEDED_ENDMONITOR;
                    break;
            }
        }

        //************************************************************
        // 内部クラス
        //************************************************************
        private class IOMonitor
        {
            /// <summary>
            /// 512 addresses, covering the eight 64-address pages, 0 to 511.
            /// </summary>
            private const int ADDR_MAX = 512;

            /// <summary>
            /// Indexed directly by address; the constructor fills every slot, so no entry is null.
            /// </summary>
            public IOAddress[] address_ = new IOAddress[ADDR_MAX];

            public IOMonitor()
            {
                for (int i = 0; i < address_.Length; ++i)
                {
                    address_[i] = new IOAddress();
                }
            }

            // 全アドレスをOFFに戻す
            public void RefreshAddress()
            {
                // Clears every address before a packet is decoded, so a bit stays on only when the
                // latest packet sets it.
                for (int i = 0; i < ADDR_MAX; ++i)
                {
                    address_[i].IsON = false;
                }
            }

            public class IOAddress
            {
                private bool isON;

                public IOAddress()
                {
                    isON = false;
                }

                public bool IsON
                {
                    get { return isON; }
                    set { isON = value; }
                }
            }
        }

        /// <summary>
        /// State behind the force-output panel: the 32 toggles, the base-address switches and the
        /// forcing mode.
        /// </summary>
        private class ForceOutButtonContainer
        {
            private bool isForcedOutputtable_;
            public Dictionary<int, ForceOutButton> forceOutButton_ = new Dictionary<int, ForceOutButton>();
            public AddressSetting addressSetting_ = new AddressSetting();
            /// <summary>
            /// Mirror of the toggles that UpdateForceOutButton keeps in step; packets are built
            /// from the toggles by MakeForceData instead.
            /// </summary>
            public byte[] forceOutBytes_ = new byte[4];

            public ForceOutButtonContainer()
            {
                isForcedOutputtable_ = false;

                for (int i = 0; i < forceOutBytes_.Length; ++i)
                {
                    forceOutBytes_[i] = 0;
                }

                // Keys 0 to 31, one per force button.
                for (int i = 0; i < 32; ++i)
                {
                    forceOutButton_[i] = new ForceOutButton(i);
                }
            }

            public bool IsForcedOutputtable
            {
                get { return isForcedOutputtable_; }
                set { isForcedOutputtable_ = value; }
            }

            public byte[] GetForceOutBytes
            {
                get { return forceOutBytes_; }
            }

            // ボタンの状態を更新し、対応するビットを加算・減算する
            public void UpdateForceOutButton(int id, bool isChecked)
            {
                forceOutButton_[id].IsChecked = isChecked;

                if (0 <= id && id < 32)
                {
                    byte bit = (byte)Math.Pow(2, id % 8);
                    // Adding or subtracting is only correct because callers always pass the
                    // opposite of the current state. Subtraction wraps in the byte: for id 10, bit
                    // is 4, -4 cast to a byte is 252, and 6 + 252 = 258 wraps to 2.
                    forceOutBytes_[id / 8] += (byte)(isChecked ? bit : -bit);
                }
            }

            public class ForceOutButton
            {
                private int id_;
                private bool isChecked_;

                public ForceOutButton(int id)
                {
                    id_ = id;
                    isChecked_ = false;
                }

                public bool IsChecked
                {
                    get { return isChecked_; }
                    set { isChecked_ = value; }
                }

                public int GetID
                {
                    get { return id_; }
                }
            }

            public class AddressSetting
            {
                private int baseAddress_;
                /// <summary>
                /// Only keys 32, 64, 128 and 256 exist; UpdateBaseAddress with any other id throws
                /// KeyNotFoundException.
                /// </summary>
                public Dictionary<int, Address> address_ = new Dictionary<int, Address>()
                {
                    { 32, new Address(32) },
                    { 64, new Address(64) },
                    { 128, new Address(128) },
                    { 256, new Address(256) },
                };

                public AddressSetting()
                {
                    baseAddress_ = 0;
                }

                public int GetBaseAddress
                {
                    get { return baseAddress_; }
                }

                // 押されたボタンの値を先頭アドレスに加算・減算する
                public void UpdateBaseAddress(int id, bool isChecked)
                {
                    address_[id].IsChecked = isChecked;
                    if (isChecked)
                    {
                        // baseAddress_ stays the sum of the checked keys only as long as each call
                        // flips the state, which ClickButtonAddress does.
                        baseAddress_ += id;
                        return;
                    }
                    baseAddress_ -= id;
                }

                public class Address
                {
                    private bool isChecked_;
                    private int id_;

                    public Address(int num)
                    {
                        isChecked_ = false;
                        id_ = num;
                    }

                    public bool IsChecked
                    {
                        get { return isChecked_; }
                        set { isChecked_ = value; }
                    }

                    public int Value
                    {
                        get { return id_; }
                    }
                }
            }
        }

        private class BaseIOButtonContainer
        {
            public Dictionary<int, BaseIOButton> baseIOButton_ = new Dictionary<int, BaseIOButton>();

            public BaseIOButtonContainer()
            {
                // Keys 0 to 448 in steps of 64, one per page; none is checked until
                // InitializeWindow selects page 0.
                for (int id = 0; id <= 448; id += 64)
                {
                    baseIOButton_[id] = new BaseIOButton(id);
                }
            }

            // 選択中のベースIDを返す（未選択なら -1）
            public int GetNowChekedBaseId
            {
                get
                {
                    // Scans in ascending order and returns the first checked page;
                    // ClickBaseIOButton keeps at most one checked, so that is the selected page.
                    for (int id = 0; id <= 448; id += 64)
                    {
                        if (baseIOButton_[id].IsChecked)
                        {
                            return baseIOButton_[id].GetBaseId;
                        }
                    }
                    return -1;
                }
            }

            public class BaseIOButton
            {
                private bool isChecked_;
                private int baseId_;

                public BaseIOButton(int id)
                {
                    isChecked_ = false;
                    baseId_ = id;
                }

                public bool IsChecked
                {
                    get { return isChecked_; }
                    set { isChecked_ = value; }
                }

                public int GetBaseId
                {
                    get { return baseId_; }
                }
            }
        }
    }
}
