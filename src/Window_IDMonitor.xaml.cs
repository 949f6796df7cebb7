/*
 * Shows a 64-cell page of per-ID status for 512 IDs and runs the start and end of ID monitoring
 * with a debug unit. A start, for the PARENT role, sends an end command over UDP, connects over
 * TCP, sends the start command and checks the reply's CRC. From then on, UDP frames arriving on
 * port 10011 are parsed on the receive thread into the shared IDMonitor flags. A 0.3 s
 * DispatcherTimer repaints the selected page from those flags. The same timer applies
 * end-of-monitor results that the receive callback or the 8 s timeout leave in the static
 * UDPState_.state_. The base-ID buttons pick which 64 IDs the page shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net; // for IPAddress
using System.Net.Sockets; // for UdpClient
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net.NetworkInformation;

namespace TorvaLin
{
    /// <summary>
    /// Window_IDMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class Window_IDMonitor : System.Windows.Window
    {
        /// <summary>
        /// Filled by StartIDMonitorOrFalse in the PARENT path before any UDP command is sent, and
        /// used by UDPTxData as the destination host for every command.
        /// </summary>
        private string debugUnitIPv4_;

        /// <summary>
        /// Created lazily on the first send and then reused for every later command from this
        /// window.
        /// </summary>
        private UdpClient udpTxClient_;
        /// <summary>
        /// Bound to local port 10011 by OpenUDPRxSocket and set back to null only by
        /// SucceededEndIDMonitor, so non-null means a receive loop was started on it.
        /// </summary>
        private UdpClient udpRxClient_;

        /// <summary>
        /// Repaint and state-polling timer, created and started by the constructor with a 0.3 s
        /// interval.
        /// </summary>
        private DispatcherTimer dispatcherTimer_;
        /// <summary>
        /// Created on the first end request, restarted by every later one, and stopped either by
        /// its own tick or by the receive callback when the end reply arrives.
        /// </summary>
        private DispatcherTimer timeoutEndIDMonitorResponseTimer_; // end id monitor command

        /// <summary>
        /// Static, so a single state is shared by every instance of this window and outlives any
        /// one of them. The UI thread (clicks, timer ticks) and the UDP receive callback both read
        /// and write it.
        /// </summary>
        public static class UDPState_
        {
            public enum State
            {
                CLOSE = 0,									// initial state
                IN_MONITOR,							// dumping
                IN_ENDMONITOR,						// start stop command send
                FAILED_ENDMONITOR,					// failed stop command
                SUCCEEDED_ENDMONITOR				// succeeded stop command
            };

            /// <summary>
            /// Starts as CLOSE, the enum's zero value, until a start succeeds.
            /// </summary>
            public static State state_;

        }

        /// <summary>
        /// Holds which of the eight 64-ID pages is selected; exactly one is checked after any
        /// ClickBaseIDButton call.
        /// </summary>
        private BaseIDButtonContainer baseIDButtonContainer_ = new BaseIDButtonContainer();
        /// <summary>
        /// Written by ReceiveIDMonitorData on the receive thread and read by DisplayIDMonitor on
        /// each timer tick.
        /// </summary>
        private IDMonitor idMonitor_ = new IDMonitor();

        /// <summary>
        /// InitializeWindow checks page 0 before the timer starts. With no page checked,
        /// GetNowChekedBaseId returns -1 and the first repaint would index address_[-1].
        /// </summary>
        public Window_IDMonitor()
        {
            // GUI
            this.InitializeComponent();
            this.InitializeWindow();
            this.LimitControlByRoleID(GlobalVar.MachineInfo.roleID);

            // Timer
            MakeDispatcherTimer(ref dispatcherTimer_);
        }

        /// <summary>
        /// Uses the overload without event args, passing the page-0 button found by name as the
        /// sender; the End button stays disabled until a start succeeds.
        /// </summary>
        private void InitializeWindow()
        {
            ClickBaseIDButton(
                this.FindName("Button_BaseID_0"),
                0);

            // Button_StartIDMonitor - default:true
            // Button_EndIDMonitor - default:false
            Button_EndIDMonitor.IsEnabled = false;
        }

        /// <summary>
        /// Both role cases are empty, so Button_IDMonitor is disabled for every role; its click
        /// handler does nothing anyway.
        /// </summary>
        private void LimitControlByRoleID(GlobalVar.MachineInfo.RoleID roleId)
        {
            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    break;
                case GlobalVar.MachineInfo.RoleID.CHILD:
                    break;
            }

            Button_IDMonitor.IsEnabled = false;
        }

        /// <summary>
        /// The ref parameter lets the method assign the field. A second call on an existing timer
        /// only restarts it and does not attach the Tick handler again.
        /// </summary>
        private void MakeDispatcherTimer(ref DispatcherTimer tmr)
        {
            if (tmr == null)
            {
                tmr = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                tmr.Interval = TimeSpan.FromSeconds(0.3);
                tmr.Tick += new EventHandler(DispatcherTimer_Tick);
            }
            tmr.Start();
        }

        /// <summary>
        /// Runs on the UI thread, which is why end-of-monitor outcomes decided on the receive
        /// thread or by the timeout are only recorded in UDPState_.state_ and applied here.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Call func per 0.3[sec]

            // ID
            DisplayIDMonitor(baseIDButtonContainer_.GetNowChekedBaseId);

            // UDP State Condition
            switch (UDPState_.state_)
            {
                // Going back to IN_MONITOR makes the receive callback parse data frames again, so
                // the page keeps updating while the user retries the end.
                case UDPState_.State.FAILED_ENDMONITOR:
                    FailedEndIDMonitor(ProgressStateCode.END_IDMONITOR_ERROR);
                    UDPState_.state_ = UDPState_.State.IN_MONITOR;
                    break;
                // CLOSE means the receive callback routes any further frame only to the default
                // branch, so nothing is parsed until the next successful start.
                case UDPState_.State.SUCCEEDED_ENDMONITOR:
                    SucceededEndIDMonitor();
                    UDPState_.state_ = UDPState_.State.CLOSE;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same create-once-then-start pattern as MakeDispatcherTimer, with an 8 s interval and the
        /// timeout handler attached.
        /// </summary>
        private void MakeTimeoutEndIDMonitorResponseTimer(ref DispatcherTimer tmr)
        {
            if (tmr == null)
            {
                tmr = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                tmr.Interval = TimeSpan.FromSeconds(8.0);
                tmr.Tick += new EventHandler(TimeoutEndIDMonitorResponseTimer_Tick);
            }
            tmr.Start();
        }

        /// <summary>
        /// Fires once after 8 s with no end response. It stops itself and hands off to the tick as
        /// a failed end before the dialog, so the timer does not fire again under it and a late
        /// reply no longer counts.
        /// </summary>
        private void TimeoutEndIDMonitorResponseTimer_Tick(object sender, EventArgs e)
        {
            timeoutEndIDMonitorResponseTimer_.Stop();
            UDPState_.state_ = UDPState_.State.FAILED_ENDMONITOR;
            System.Windows.MessageBox.Show("『IDモニタ終了』の処理をタイムアウトで中断しました。\r\n" +
                                           "原因として、デバッグユニットの無線圏外にいることが考えられます。\r\n" +
                                           "デバッグユニットの接続を確認して、再度『IDモニタ終了』を試みてください。", "エラー（タイムアウト）");
        }

        /// <summary>
        /// Re-enables only the End button; Start, I/O Monitor and Config stay disabled because
        /// monitoring is still running.
        /// </summary>
        private void FailedEndIDMonitor(ProgressStateCode stateCode)
        {
            Console.WriteLine("Call FailedEndIDMonitor()");

            Button_EndIDMonitor.IsEnabled = true;

            // progress state
            UpdateProgressStatus(stateCode);
        }

        /// <summary>
        /// Closing the socket ends receiving. A receive still pending on it then completes with
        /// ObjectDisposedException in ReceiveCallback, and the next OpenUDPRxSocket binds a new
        /// socket.
        /// </summary>
        private void SucceededEndIDMonitor()
        {
            Console.WriteLine("Call SucceededEndIDMonitor()");

            // close receive socket
            if (udpRxClient_ != null)
            {
                udpRxClient_.Close();
                udpRxClient_ = null;
            }

            // Blocks the UI thread for 2 s before the navigation and Start buttons come back.
            Thread.Sleep(2000);

            Button_StartIDMonitor.IsEnabled = true;

            Button_IOMonitor.IsEnabled = true;
            Button_Config.IsEnabled = true;
            
            // progress state
            UpdateProgressStatus(ProgressStateCode.END_IDMONITOR_SUCCESS);
        }

        /// <summary>
        /// Repaints cells 0..63 from address_[baseId + offset]. For example, base 448 reads indices
        /// 448..511, the last valid entries of the 512-entry table.
        /// </summary>
        private void DisplayIDMonitor(int baseId)
        {
            for (int addrOffset = 0; addrOffset < 64; addrOffset++)
            {
                System.Windows.Controls.Border border = (System.Windows.Controls.Border)this.FindName("Border_IDState" + addrOffset);
                // Disconnection is tested first, so a disconnected ID is shown red even if its
                // register flag is also set.
                if (idMonitor_.address_[baseId + addrOffset].IsDisconnecting == true)
                {
                    border.Background = new SolidColorBrush(Colors.Red);
                }
                else if (idMonitor_.address_[baseId + addrOffset].ExistsRegister == true)
                {
                    border.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    border.Background = new SolidColorBrush(Colors.White);
                }
            }
        }

        /// <summary>
        /// Opens the I/O monitor window and closes this one; this handler does not touch the
        /// sockets or the static state.
        /// </summary>
        private void Button_IOMonitor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Window_IOMonitor window = new Window_IOMonitor();
            window.Show();
            this.Close(); // close current window
        }

        private void Button_AboutThisSoftware_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Window_AboutThisSoftware window = new Window_AboutThisSoftware();
            window.Show();
        }

        /// <summary>
        /// The three buttons are disabled first so the start cannot be re-entered, and the receive
        /// socket is opened before any command is sent.
        /// </summary>
        private void Button_StartIDMonitor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button_StartIDMonitor.IsEnabled = false;
            Button_IOMonitor.IsEnabled = false;
            Button_Config.IsEnabled = false;

            // On a failed start the socket is left open, and a later start reuses it.
            OpenUDPRxSocket();

            if (StartIDMonitorOrFalse(GlobalVar.MachineInfo.roleID) == false)
            {
                return;
            }

            SucceededStartIDMonitor();
        }

        /// <summary>
        /// Each step reports its progress before it runs. Any failure restores the buttons through
        /// FailedStartIDMonitor and returns false. The CHILD role does no network work and returns
        /// true at once.
        /// </summary>
        private bool StartIDMonitorOrFalse(GlobalVar.MachineInfo.RoleID roleId)
        {
            UpdateProgressStatus(ProgressStateCode.INITIAL);
            UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_BEGIN);

            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:

                    // get ip address
                    UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_GET_IPADDRESS);
                    debugUnitIPv4_ = Helper.GetDefaultGatewayIPAddress();

                    UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_SEND_END_IDMONITOR);
                    // Sends the end command over UDP and waits 2 s before the TCP start, blocking
                    // the UI thread for that time.
                    UDPTxData(SendCommand.EndIDMonitor()); // hard stop
                    System.Threading.Thread.Sleep(2000);  // hard stop

                    // connect
                    UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_BEFORE_CONNECT);
                    TcpClient tcp = null;
                    NetworkStream nStream = null;
                    // An empty address aborts before any TCP connection is attempted.
                    if (debugUnitIPv4_ == "")
                    {
                        Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");
                        MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。\r\nデバッグユニットに接続してください。");
                        FailedStartIDMonitor(ProgressStateCode.START_IDMONITOR_ERROR_BEFORE_CONNECT);
                        return false;
                    }
                    else
                    {
                        UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_CONNECT);
                        if (Helper.ConnectToDebugUnitOrFalse(ref tcp, ref nStream, debugUnitIPv4_) == false)
                        {
                            FailedStartIDMonitor(ProgressStateCode.START_IDMONITOR_ERROR_CONNECT);
                            return false;
                        }
                    }

                    // start dump i/o
                    UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_SEND_START_IDMONITOR);
                    SendCommand.StartIDMonitor(ref nStream);

                    // response data
                    UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_WAIT_RESPONSE);
                    // The TCP response must fit in this 256-byte buffer.
                    byte[] rcvBytes = new byte[256];
                    Helper.ReceiveResponseInTCP(ref nStream, ref rcvBytes);  // CRC Check but ignore userID

                    // close tcp, ipv4
                    UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_CLOSE_SOCKET);
                    // The TCP connection is closed before the CRC check, so a CRC failure does not
                    // leave it open.
                    Helper.CloseSocketInTCP(ref tcp, ref nStream);

                    // crc check
                    UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_CHECK_CRC);
                    if (Helper.IsCRCMatched(ref rcvBytes) == false)
                    {
                        MessageBox.Show("CRCの照合に失敗しました。\r\n再度『IDモニタ開始』を試みてください。", "CRC照合エラー");
                        FailedStartIDMonitor(ProgressStateCode.START_IDMONITOR_ERROR_CHECK_CRC);
                        return false;
                    }
                    break;

                // CHILD does no network exchange here, so the caller goes straight to
                // SucceededStartIDMonitor.
                case GlobalVar.MachineInfo.RoleID.CHILD:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Restores the buttons that Button_StartIDMonitor_Click disabled; UDPState_.state_ is not
        /// changed and the receive socket stays open.
        /// </summary>
        private void FailedStartIDMonitor(ProgressStateCode stateCode)
        {
            Button_StartIDMonitor.IsEnabled = true;
            Button_IOMonitor.IsEnabled = true;
            Button_Config.IsEnabled = true;

            // progress state
            UpdateProgressStatus(stateCode);
        }

        /// <summary>
        /// The state is set before the 2 s sleep, so frames arriving during the sleep are already
        /// parsed on the receive thread; End becomes usable only after it.
        /// </summary>
        private void SucceededStartIDMonitor()
        {
            UDPState_.state_ = UDPState_.State.IN_MONITOR;
            Thread.Sleep(2000);

            Button_EndIDMonitor.IsEnabled = true;

            // progress state
            UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_SUCCESS);
        }

        /// <summary>
        /// The declaration order here is not the progress order; the bar value for each code is set
        /// in UpdateProgressStatus, on a 0..10 scale.
        /// </summary>
        private enum ProgressStateCode
        {
            INITIAL = 0,
            CLOSE,
            START_IDMONITOR_BEGIN,
            START_IDMONITOR_SEND_END_IDMONITOR,
            START_IDMONITOR_GET_IPADDRESS,
            START_IDMONITOR_BEFORE_CONNECT,
            START_IDMONITOR_CONNECT,
            START_IDMONITOR_SEND_START_IDMONITOR,
            START_IDMONITOR_WAIT_RESPONSE,
            START_IDMONITOR_CLOSE_SOCKET,
            START_IDMONITOR_CHECK_CRC,
            START_IDMONITOR_SUCCESS,
            START_IDMONITOR_ERROR_BEFORE_CONNECT,
            START_IDMONITOR_ERROR_CONNECT,
            START_IDMONITOR_ERROR_CHECK_CRC,
            END_IDMONITOR_STATE0,
            END_IDMONITOR_STATE1,
            END_IDMONITOR_STATE2,
            END_IDMONITOR_STATE3,
            END_IDMONITOR_SUCCESS,
            END_IDMONITOR_ERROR
        };

        // 進行状態を更新
        private void UpdateProgressStatus(ProgressStateCode stateCode)
        {
            // Codes without a case, such as START_IDMONITOR_BEGIN, leave the bar and label
            // unchanged. The trailing Invoke of an empty delegate at Background priority returns
            // only after the dispatcher has handled higher-priority work, including rendering.
            // That makes each new label and bar value appear even while the caller keeps the UI
            // thread busy.
            switch (stateCode)
            {
                // Every start and end sequence calls INITIAL first, which resets the bar to 0 of
                // 10, shows it and clears the label.
                case ProgressStateCode.INITIAL:
                    ProgressBar_Status.Minimum = 0;
                    ProgressBar_Status.Maximum = 10;
                    ProgressBar_Status.Value = 0;
                    ProgressBar_Status.Visibility = System.Windows.Visibility.Visible;
                    Label_Status.Content = "";
                    break;
                case ProgressStateCode.CLOSE:
                    ProgressBar_Status.Minimum = 0;
                    ProgressBar_Status.Maximum = 10;
                    ProgressBar_Status.Value = 0;
                    ProgressBar_Status.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case ProgressStateCode.START_IDMONITOR_GET_IPADDRESS:
                    ProgressBar_Status.Value = 1;
                    Label_Status.Content = "IPアドレスを取得しています。";
                    break;
                case ProgressStateCode.START_IDMONITOR_SEND_END_IDMONITOR:
                    ProgressBar_Status.Value = 2;
                    Label_Status.Content = "IDモニタ終了中。";
                    break;
                case ProgressStateCode.START_IDMONITOR_BEFORE_CONNECT:
                    ProgressBar_Status.Value = 3;
                    Label_Status.Content = "IDモニタ開始準備中です。";
                    break;
                case ProgressStateCode.START_IDMONITOR_CONNECT:
                    ProgressBar_Status.Value = 4;
                    Label_Status.Content = "デバッグユニットに接続しています。";
                    break;
                case ProgressStateCode.START_IDMONITOR_SEND_START_IDMONITOR:
                    ProgressBar_Status.Value = 5;
                    Label_Status.Content = "IDモニタ開始処理中です(1)。";
                    break;
                case ProgressStateCode.START_IDMONITOR_WAIT_RESPONSE:
                    ProgressBar_Status.Value = 6;
                    Label_Status.Content = "I/Oモニタ開始処理中です(2)。";
                    break;
                case ProgressStateCode.START_IDMONITOR_CLOSE_SOCKET:
                    ProgressBar_Status.Value = 7;
                    Label_Status.Content = "IDモニタ開始処理中です(3)。";
                    break;
                case ProgressStateCode.START_IDMONITOR_CHECK_CRC:
                    ProgressBar_Status.Value = 8;
                    Label_Status.Content = "IDモニタ開始処理中です(4)。";
                    break;
                case ProgressStateCode.START_IDMONITOR_SUCCESS:
                    ProgressBar_Status.Visibility = System.Windows.Visibility.Hidden;
                    Label_Status.Content = "IDモニタ中";
                    break;
                case ProgressStateCode.START_IDMONITOR_ERROR_BEFORE_CONNECT:
                    ProgressBar_Status.Visibility = System.Windows.Visibility.Hidden;
                    Label_Status.Content = "IPアドレスの取得に失敗しました。";
                    break;
                case ProgressStateCode.START_IDMONITOR_ERROR_CONNECT:
                    ProgressBar_Status.Visibility = System.Windows.Visibility.Hidden;
                    Label_Status.Content = "接続に失敗しました。";
                    break;
                case ProgressStateCode.START_IDMONITOR_ERROR_CHECK_CRC:
                    ProgressBar_Status.Visibility = System.Windows.Visibility.Hidden;
                    Label_Status.Content = "CRCの照合に失敗しました。";
                    break;
                case ProgressStateCode.END_IDMONITOR_STATE0:
                    ProgressBar_Status.Value = 1;
                    Label_Status.Content = "IDモニタを終了します。";
                    break;
                case ProgressStateCode.END_IDMONITOR_STATE1:
                    ProgressBar_Status.Value = 2;
                    Label_Status.Content = "IDモニタ終了処理中です(1)。";
                    break;
                case ProgressStateCode.END_IDMONITOR_STATE2:
                    ProgressBar_Status.Value = 3;
                    Label_Status.Content = "IDモニタ終了処理中です(2)。";
                    break;
                // The end sequence jumps from 3 to 9 on the 10-step bar.
                case ProgressStateCode.END_IDMONITOR_STATE3:
                    ProgressBar_Status.Value = 9;
                    Label_Status.Content = "IDモニタ終了処理中です(3)。";
                    break;
                case ProgressStateCode.END_IDMONITOR_SUCCESS:
                    ProgressBar_Status.Visibility = System.Windows.Visibility.Hidden;
                    Label_Status.Content = "IDモニタを終了しました。";
                    break;
                case ProgressStateCode.END_IDMONITOR_ERROR:
                    ProgressBar_Status.Visibility = System.Windows.Visibility.Hidden;
                    Label_Status.Content = "IDモニタの終了に失敗しました。";
                    break;
            }

            // force updation
            this.Dispatcher.Invoke(new Action(delegate()
            {
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Sends asynchronously to port 10020 on debugUnitIPv4_. The client is passed as the async
        /// state so SendCallback completes the send on the same object.
        /// </summary>
        private void UDPTxData(byte[] sendBytes)
        {
            if (udpTxClient_ == null)
            {
                udpTxClient_ = new UdpClient();
            }

            udpTxClient_.BeginSend(
                sendBytes,
                sendBytes.Length,
                debugUnitIPv4_,
                10020,
                new AsyncCallback(SendCallback),
                udpTxClient_
            );
        }

        /// <summary>
        /// Send errors are only written to the console. The caller is never told, so a lost end
        /// command is caught only by the 8 s timeout.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            UdpClient udpTxClient = (UdpClient)ar.AsyncState;
            try
            {
                udpTxClient.EndSend(ar);
            }
            catch (SocketException e)
            {
                Console.WriteLine("送信エラー({0}/{1})", e.Message, e.ErrorCode);
                return;
            }
            catch (ObjectDisposedException)
            {
                Console.WriteLine("Socketは閉じられています。");
                return;
            }
        }

        // global variable for still receive at tab changed
        private void OpenUDPRxSocket()
        {
            // One receive loop per socket: this method arms a receive only when it creates the
            // socket.
            if (udpRxClient_ == null)
            {
                IPEndPoint localEP = new IPEndPoint(IPAddress.Any, 10011);
                udpRxClient_ = new UdpClient(localEP);
                // A socket left open by a failed start is still receiving, so only a new one
                // starts a receive.
                udpRxClient_.BeginReceive(new AsyncCallback(ReceiveCallback), udpRxClient_);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a datagram arrives or the socket fails, then re-arms
        /// itself to keep the loop going.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            // get UdpClient
            UdpClient udpRxClient = (UdpClient)ar.AsyncState;
            IPEndPoint remoteEP = null;
            // get received data
            byte[] rcvBytes;
            try
            {
                rcvBytes = udpRxClient.EndReceive(ar, ref remoteEP);
            }
            catch (SocketException ex)
            {
                Console.WriteLine("受信エラー({0}/{1})", ex.Message, ex.ErrorCode);
                // 10054 is WSAECONNRESET, which Windows can report on a UDP socket after an
                // earlier send drew an ICMP port-unreachable reply. Re-arming keeps the loop
                // alive; any other socket error returns without re-arming.
                switch (ex.ErrorCode)
                {
                    case 10054: // Forced close
                        Console.WriteLine("ErrorTrap: 10054");
                        udpRxClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpRxClient); // call callback again
                        return;
                    default:
                        return;
                }
            }
            catch (ObjectDisposedException)
            {
                // The socket was closed on the UI thread; the next start opens a new one. This
                // callback leaves udpRxClient_ alone, so port 10011 stays free.
                Console.WriteLine("UDP Socketはすでに閉じられています。");
                return;
            }

            // Frames are routed by the current state, using bytes 3 and 4 as the command code.
            // Every path except a successful end response re-arms BeginReceive, so the receive
            // loop stops only after the end-monitor reply passes its CRC check.
            switch (UDPState_.state_)
            {
                // Frames with any other code are dropped but still re-arm the receive. The length
                // test guards the reads of bytes 3 and 4.
                case UDPState_.State.IN_MONITOR:
                    // 0x32 0x39
                    if (rcvBytes.Length > 4 && rcvBytes[3] == 0x32 && rcvBytes[4] == 0x39)
                    {
                        ReceiveIDMonitorData(ref rcvBytes);
                    }
                    goto default;
                case UDPState_.State.IN_ENDMONITOR:
                    // 0x32 0x41
                    if (rcvBytes.Length > 4 && rcvBytes[3] == 0x32 && rcvBytes[4] == 0x41)
                    {
                        // Stopping the timeout here keeps a late timeout tick from overwriting the
                        // state this reply sets. After a success no new receive is armed, because
                        // SucceededEndIDMonitor closes this socket; after a CRC failure monitoring
                        // goes on, so receiving does too.
                        timeoutEndIDMonitorResponseTimer_.Stop();
                        ReceiveEndIDMonitorResponse(ref rcvBytes);
                        if (UDPState_.state_ != UDPState_.State.SUCCEEDED_ENDMONITOR) { goto default; }
                    }
                    else { goto default; }
                    break;
                default:
                    udpRxClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpRxClient); // call callback again
                    break;
            }

        }

        /// <summary>
        /// Frame layout as read here: byte 0 is skipped, bytes 7..10 carry a four-character hex
        /// length, and from byte 11 come the register bytes followed by the same number of
        /// disconnection bytes. Invalid frames are logged and ignored, leaving the table unchanged.
        /// </summary>
        private void ReceiveIDMonitorData(ref byte[] rcvBytes)
        {
            // check rcvBytes's crc (from ctl-char to crc except frame)
            byte[] arrayForCRCCheck = new byte[rcvBytes.Length - 1];
            // Byte 0 is left out, and the frame is accepted only when CRCBytes over the remaining
            // bytes, which include the received CRC, returns 0.
            Array.Copy(rcvBytes, 1, arrayForCRCCheck, 0, rcvBytes.Length - 1);
            if (CRC16_CCITT_kermit.CRCBytes(arrayForCRCCheck) != 0)
            {
                Console.WriteLine("CRC ERROR: ReceiveIOMonitorData()");
                return;
            }

            // Byte 10 is the last length character, so 11 is the shortest frame whose header can
            // be read.
            if (rcvBytes.Length < 11)
            {
                Console.WriteLine("LENGTH ERROR: ReceiveIDMonitorData()");
                return;
            }

            // get variable diterminer
            string idRegisterLengthHex =
                "" +
                (char)rcvBytes[7] +
                (char)rcvBytes[8] +
                (char)rcvBytes[9] +
                (char)rcvBytes[10]
                ;

            // convert string to int
            int idRegisterLength;
            // The four bytes are read as characters and parsed as hex; for example "0040" gives
            // 64, meaning 32 register bytes and 32 disconnection bytes.
            if (int.TryParse(idRegisterLengthHex, System.Globalization.NumberStyles.AllowHexSpecifier,
                             System.Globalization.NumberFormatInfo.CurrentInfo, out idRegisterLength) == false)
            {
                Console.WriteLine("LENGTH ERROR: ReceiveIDMonitorData()");
                return;
            }

            // Both arrays take 2 × (len / 2) bytes from index 11, and each byte covers 4
            // addresses. For len 256 that is 128 + 128 bytes, needing a 267-byte frame and filling
            // exactly 512 addresses. An odd length is floored: 5 gives 2 bytes each.
            if (idRegisterLength < 0 ||
                11 + (idRegisterLength / 2) * 2 > rcvBytes.Length ||
                (idRegisterLength / 2) * 4 > idMonitor_.address_.Length)
            {
                Console.WriteLine("LENGTH ERROR: ReceiveIDMonitorData()");
                return;
            }

            byte[] existsRegisters = new byte[idRegisterLength / 2]; // 1byte has 1bit[register] - 4bit
            Array.Copy(rcvBytes, 11, existsRegisters, 0, idRegisterLength / 2);

            byte[] isDisconnections = new byte[idRegisterLength / 2]; // 1byte has 1bit[register] - 4bit
            Array.Copy(rcvBytes, 11 + existsRegisters.Length, isDisconnections, 0, idRegisterLength / 2);

            // update i/o table
            int addr_count = 0x00;
            // Only the low four bits of each byte are used: bit 0 maps to the first of its four
            // addresses and bit 3 to the last.
            byte[] bitMasks = new byte[] { 0x01, 0x02, 0x04, 0x08 };

            // for Register
            for (int addr = 0; addr < existsRegisters.Length; addr++) // per 2[byte] -> 4[bit]
            {
                for (int modBit = 0; modBit < bitMasks.Length; modBit++)
                {
                    if ((existsRegisters[addr] & (bitMasks[modBit])) != 0)
                    {
                        idMonitor_.address_[addr_count++].ExistsRegister = true;
                    }
                    else
                    {
                        idMonitor_.address_[addr_count++].ExistsRegister = false;
                    }
                }
            }

            // for Disconect
            addr_count = 0x00;
            for (int addr = 0; addr < isDisconnections.Length; addr++) // per 2[byte] -> 4[bit]
            {
                for (int modBit = 0; modBit < bitMasks.Length; modBit++)
                {
                    if ((isDisconnections[addr] & (bitMasks[modBit])) != 0)
                    {
                        idMonitor_.address_[addr_count++].IsDisconnecting = true;
                    }
                    else
                    {
                        idMonitor_.address_[addr_count++].IsDisconnecting = false;
                    }
                }
            }
        }

        /// <summary>
        /// The only result passed back is UDPState_.state_. The next tick then re-enables End on
        /// FAILED_ENDMONITOR, or closes receiving on SUCCEEDED_ENDMONITOR.
        /// </summary>
        private void ReceiveEndIDMonitorResponse(ref byte[] rcvBytes)
        {
            Console.WriteLine("IDモニタ終了コマンドのレスポンスを受信しました。");

            // check rcvBytes's crc (from ctl-char to crc except frame)
            byte[] arrayForCRCCheck = new byte[rcvBytes.Length - 1];
            Array.Copy(rcvBytes, 1, arrayForCRCCheck, 0, rcvBytes.Length - 1);
            if (CRC16_CCITT_kermit.CRCBytes(arrayForCRCCheck) != 0)
            {
                MessageBox.Show("レスポンスのCRCの照合に失敗しました。\r\n再度『IDモニタ終了』を試みてください。", "CRC照合エラー");
                Console.WriteLine("CRC ERROR: ReceiveEndIDMonitorResponse()");
                UDPState_.state_ = UDPState_.State.FAILED_ENDMONITOR;
                return;
            }
            else
            {
                Console.WriteLine("IDモニタ終了コマンドのレスポンスのCRC照合に成功しました。");
                UDPState_.state_ = UDPState_.State.SUCCEEDED_ENDMONITOR;
            }
        }

        /// <summary>
        /// Disabled first so a second end request cannot start while one is pending;
        /// FailedEndIDMonitor is what enables it again.
        /// </summary>
        private void Button_EndIDMonitor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button_EndIDMonitor.IsEnabled = false;
            ClickEndIDMonitorButton(GlobalVar.MachineInfo.roleID);
        }

        // IDMonitor instance
        private class IDMonitor
        {
            /// <summary>
            /// 512 entries, which is eight pages of 64 IDs.
            /// </summary>
            private const int ADDR_MAX = 512;
            public IDAddress[] address_ = new IDAddress[ADDR_MAX];

            public IDMonitor()
            {
                for(int addrCount = 0; addrCount < address_.Length; addrCount++)
                {
                    address_[addrCount] = new IDAddress();
                }
            }

            /// <summary>
            /// Clears both flags of every address back to their constructor values.
            /// </summary>
            public void RefreshAddress()
            {
                for (int addrCount = 0; addrCount < ADDR_MAX; addrCount++)
                {
                    address_[addrCount].ExistsRegister = false; // always 5[Hz]
                    address_[addrCount].IsDisconnecting = false; // DP change event
                }
            }

            public class IDAddress
            {
                private bool existsRegister;
                private bool isDisconnecting;

                public IDAddress()
                {
                    existsRegister = false;
                    isDisconnecting = false;
                }

                public bool ExistsRegister
                {
                    get { return existsRegister; }
                    set { existsRegister = value; }
                }

                public bool IsDisconnecting
                {
                    get { return isDisconnecting; }
                    set { isDisconnecting = value; }
                }
            }
        }
        /// <summary>
        /// For PARENT, the state is set and the timeout started before the command is sent, so a
        /// fast reply is already routed as an end response. For CHILD, no command is sent and the
        /// next tick performs the successful end.
        /// </summary>
        private void ClickEndIDMonitorButton(GlobalVar.MachineInfo.RoleID roleId)
        {
            UpdateProgressStatus(ProgressStateCode.INITIAL);
            UpdateProgressStatus(ProgressStateCode.END_IDMONITOR_STATE0);

            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:

                    UpdateProgressStatus(ProgressStateCode.END_IDMONITOR_STATE1);
                    UDPState_.state_ = UDPState_.State.IN_ENDMONITOR;
                    MakeTimeoutEndIDMonitorResponseTimer(ref timeoutEndIDMonitorResponseTimer_);

                    UpdateProgressStatus(ProgressStateCode.END_IDMONITOR_STATE3);
                    UDPTxData(SendCommand.EndIDMonitor()); // hard stop
                    break;
                case GlobalVar.MachineInfo.RoleID.CHILD:
                    UDPState_.state_ = UDPState_.State.SUCCEEDED_ENDMONITOR;
                    break;
            }
        }

        private class BaseIDButtonContainer
        {
            /// <summary>
            /// Keyed by page base: 0, 64, …, 448.
            /// </summary>
            public Dictionary<int, BaseIDButton> baseIDButton_ = new Dictionary<int, BaseIDButton>();

            public BaseIDButtonContainer()
            {
                // Creates 8 entries, all unchecked.
                for (int baseId = 0; baseId <= 448; baseId += 64)
                {
                    baseIDButton_[baseId] = new BaseIDButton(baseId);
                }
            }

            public class BaseIDButton
            {
                private bool isChecked_;
                private int baseId_;

                public BaseIDButton(int id)
                {
                    isChecked_ = false; // default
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

            /// <summary>
            /// Scans pages in ascending order and returns the first checked base, or -1 when none
            /// is checked.
            /// </summary>
            public int GetNowChekedBaseId
            {
                get
                {
                    for (int baseId = 0; baseId <= 448; baseId += 64)
                    {
                        if (baseIDButton_[baseId].IsChecked == true)
                        {
                            return baseIDButton_[baseId].GetBaseId;
                        }
                    }
                    return -1; // else
                }
            }
        }

        /// <summary>
        /// Opens the configuration window and closes this one.
        /// </summary>
        private void Button_Config_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Window_Config window = new Window_Config();
            window.Show();
            this.Close(); // close current window
        }

        private void Button_IDMonitor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // nothing to do
        }

        /// <summary>
        /// Each of the eight page handlers passes its own base to the shared selection logic.
        /// </summary>
        private void Button_BaseID_0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClickBaseIDButton(sender, e, 0);
        }

        private void Button_BaseID_64_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClickBaseIDButton(sender, e, 64);
        }

        private void Button_BaseID_128_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClickBaseIDButton(sender, e, 128);
        }

        private void Button_BaseID_192_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClickBaseIDButton(sender, e, 192);
        }

        private void Button_BaseID_256_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClickBaseIDButton(sender, e, 256);
        }

        private void Button_BaseID_320_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClickBaseIDButton(sender, e, 320);
        }

        private void Button_BaseID_384_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClickBaseIDButton(sender, e, 384);
        }

        private void Button_BaseID_448_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClickBaseIDButton(sender, e, 448);
        }

        /// <summary>
        /// Same logic as the two-argument overload; the event args are not used.
        /// </summary>
        private void ClickBaseIDButton(object sender, System.Windows.RoutedEventArgs e, int baseId)
        {
            System.Windows.Controls.Button ctrl = (System.Windows.Controls.Button)sender;

            // Clicking the page already selected changes nothing.
            if (baseIDButtonContainer_.baseIDButton_[baseId].IsChecked == true)
            {
                return;
            }

            // Checks the chosen page and paints its button light green; every other page is
            // unchecked and its button, found by the name "Button_BaseID_" plus its base, is reset
            // to WhiteSmoke.
            int[] baseIdArray = new int[] { 0, 64, 128, 192, 256, 320, 384, 448 };
            for (int arrayCount = 0; arrayCount < baseIdArray.Length; arrayCount++)
            {
                if (baseIdArray[arrayCount] == baseId)
                {
                    baseIDButtonContainer_.baseIDButton_[baseId].IsChecked = true;
                    ctrl.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    baseIDButtonContainer_.baseIDButton_[baseIdArray[arrayCount]].IsChecked = false;
                    System.Windows.Controls.Button buttonForReset = (System.Windows.Controls.Button)this.FindName("Button_BaseID_" + baseIdArray[arrayCount]);
                    buttonForReset.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }

            // 0x3F + 1 gives 64 labels. For base 128 they read 128..191, while the cell colours
            // follow at the next tick.
            for (int addrOffset = 0; addrOffset < 0x3F + 1; addrOffset++)
            {
                System.Windows.Controls.TextBlock textBlock = (System.Windows.Controls.TextBlock)this.FindName("TextBlock_IDState" + addrOffset);
                textBlock.Text = (baseId + addrOffset).ToString();
            }
        }

        /// <summary>
        /// Used by InitializeWindow, which has no click event args to pass.
        /// </summary>
        private void ClickBaseIDButton(object sender, int baseId)
        {
            System.Windows.Controls.Button ctrl = (System.Windows.Controls.Button)sender;

            if (baseIDButtonContainer_.baseIDButton_[baseId].IsChecked == true)
            {
                return;
            }

            int[] baseIdArray = new int[] { 0, 64, 128, 192, 256, 320, 384, 448 };
            for (int arrayCount = 0; arrayCount < baseIdArray.Length; arrayCount++)
            {
                if (baseIdArray[arrayCount] == baseId)
                {
                    baseIDButtonContainer_.baseIDButton_[baseId].IsChecked = true;
                    ctrl.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    baseIDButtonContainer_.baseIDButton_[baseIdArray[arrayCount]].IsChecked = false;
                    System.Windows.Controls.Button buttonForReset = (System.Windows.Controls.Button)this.FindName("Button_BaseID_" + baseIdArray[arrayCount]);
                    buttonForReset.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }

            for (int addrOffset = 0; addrOffset < 0x3F + 1; addrOffset++)
            {
                System.Windows.Controls.TextBlock textBlock = (System.Windows.Controls.TextBlock)this.FindName("TextBlock_IDState" + addrOffset);
                textBlock.Text = (baseId + addrOffset).ToString();
            }
        }
    }
}
