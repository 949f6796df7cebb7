/*
 * Runs a WPF panel that starts and ends ID monitoring on a debug unit and shows the registration
 * and disconnection flags of 512 IDs, 64 at a time. Start binds a UDP receive socket on port 10011
 * and then, for the parent role only, runs a blocking sequence on the UI thread: a UDP end
 * command, then a TCP start handshake. The receive callback decodes each "29" packet into the
 * shared address table. A 0.3 s dispatcher timer repaints the 64 cells of the selected page and
 * acts on the static state that the callback and the end path set, so the result of ending reaches
 * the buttons through that state. Ending sends an end command over UDP and waits up to 8 s for a
 * "2A" response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using System.Net;
using System.Net.Sockets;

using System.Threading;

namespace TorvaLin
{
    public partial class Control_IDMonitor : UserControl
    {

        /// <summary>
        /// Holds one entry per ID, written by ReceiveIDMonitorData on the receive thread and read
        /// by DisplayIDMonitor on the UI thread. An entry's index is the ID number itself.
        /// </summary>
        private class IDMonitor
        {
            /// <summary>
            /// 512 entries make eight pages of 64, which matches the eight base IDs 0 to 448 that
            /// the page buttons select.
            /// </summary>
            private const int ADDR_MAX = 512;
            public IDAddress[] address_ = new IDAddress[ADDR_MAX];

            /// <summary>
            /// Two flags per ID. DisplayIDMonitor checks IsDisconnecting first, so a disconnecting
            /// ID shows red even when it is also registered.
            /// </summary>
            public class IDAddress
            {
                private bool existsRegister;
                private bool isDisconnecting;
                public IDAddress()
                {
                    this.existsRegister = false;
                    this.isDisconnecting = false;
                }
                public bool ExistsRegister
                {
                    get
                    {
                        return this.existsRegister;
                    }
                    set
                    {
                        this.existsRegister = value;
                    }
                }
                public bool IsDisconnecting
                {
                    get
                    {
                        return this.isDisconnecting;
                    }
                    set
                    {
                        this.isDisconnecting = value;
                    }
                }
            }

            // コンストラクタ
            public IDMonitor()
            {
                // Every slot is filled here, so later indexing by ID never finds a null entry.
                for (int i = 0; i < address_.Length; i++)
                {
                    address_[i] = new IDAddress();
                }
            }

            // IDMonitor.addressをクリアする
            public void RefreshAddress()
            {
                // Sets all 512 entries back to the constructor's state, with both flags false.
                for (int i = 0; i < ADDR_MAX; ++i)
                {
                    address_[i].ExistsRegister   = false;
                    address_[i].IsDisconnecting = false;
                }
            }

        }

        /// <summary>
        /// Tracks which page button is selected. It is keyed by base ID, 0, 64, …, 448, so each key
        /// is the first ID shown on that page.
        /// </summary>
        private class BaseIDButtonContainer
        {
            // key:  baseId
            // item: BaseIDButton
            public Dictionary<int, BaseIDButton> baseIDButton_ = new Dictionary<int, BaseIDButton>();
            /// <summary>
            /// Keeps the selection flag for one page button and the base ID it stands for. The WPF
            /// button's own colour is set apart from this, in ClickBaseIDButton.
            /// </summary>
            public class BaseIDButton
            {
                private bool isChecked_;
                private int baseId_;

                // コンストラクタ
                public BaseIDButton(int id)
                {
                    this.isChecked_ = false;
                    this.baseId_    = id;
                }
                public bool IsChecked
                {
                    get
                    {
                        return this.isChecked_;
                    }
                    set
                    {
                        this.isChecked_ = value;
                    }
                }
                public int GetBaseId
                {
                    get
                    {
                        return this.baseId_;
                    }
                }
            }

            /// <summary>
            /// Creates exactly eight entries, for 0, 64, 128, 192, 256, 320, 384 and 448.
            /// ClickBaseIDButton and the getter below index the dictionary with these same keys.
            /// </summary>
            public BaseIDButtonContainer()
            {
                // baseIDButton_を用意する
                for (int baseId = 0; baseId <= 448; baseId += 64)
                {
                    this.baseIDButton_[baseId] = new BaseIDButton(baseId);
                }
            }

            // 選択されている（IsCheckedがtrueの）baseIdを返す
            public int GetNowChekedBaseId
            {
                // Walks the keys in ascending order and returns the first checked one.
                // ClickBaseIDButton keeps at most one entry checked, so this is the selected page.
                get
                {
                    for (int baseId = 0; baseId <= 448; baseId += 64)
                    {
                        if (this.baseIDButton_[baseId].IsChecked)
                            return this.baseIDButton_[baseId].GetBaseId;
                    }
                    // -1 means no page is selected. InitializeWindow selects page 0 before the
                    // timer starts, so the tick sees a real base ID.
                    return -1;
                }
            }
        }


        /// <summary>
        /// The state is static, so it is shared by every instance of this control. Both the UI
        /// thread and the UDP receive callback thread read and write it.
        /// </summary>
        public static class UDPState_
        {
            public enum State
            {
                CLOSE,
                IN_MONITOR,
                IN_ENDMONITOR,
                FAILED_ENDMONITOR,
                SUCCEEDED_ENDMONITOR,
            }
            /// <summary>
            /// It starts as CLOSE, the enum's default value. Start sets IN_MONITOR and End sets
            /// IN_ENDMONITOR. The callback or the 8 s timer sets FAILED_ENDMONITOR or
            /// SUCCEEDED_ENDMONITOR, and the next tick turns those back into IN_MONITOR or CLOSE.
            /// </summary>
            public static State state_;
        }

        /// <summary>
        /// The main window is used to enable and disable the left-side menu while monitoring runs.
        /// </summary>
        private Window_MainMonitor          mainWindow_;
        /// <summary>
        /// Only the parent start path fills this, from the default gateway address. UDPTxData sends
        /// to this host.
        /// </summary>
        private string                      debugUnitIPv4_;
        /// <summary>
        /// Counts ticks without monitor data while in IN_MONITOR. The tick increments it, and each
        /// "29" packet sets it back to 0.
        /// </summary>
        private int                         timeoutCount_;

        /// <summary>
        /// Created on the first send and kept for all later sends.
        /// </summary>
        private UdpClient                   udpTxClient_;
        /// <summary>
        /// Bound to port 10011 while monitoring. A null value means no socket is open, so
        /// OpenUDPRxSocket creates one.
        /// </summary>
        private UdpClient                   udpRxClient_;

        /// <summary>
        /// Runs the 0.3 s repaint and state loop for the whole life of the control.
        /// </summary>
        private DispatcherTimer             dispatcherTimer_;
        /// <summary>
        /// Watches one end request for up to 8 s. It is created once and restarted on each End
        /// click.
        /// </summary>
        private DispatcherTimer             timeoutEndIDMonitorResponseTimer_;

        private BaseIDButtonContainer       baseIDButtonContainer_ = new BaseIDButtonContainer();
        
        private IDMonitor                   idMonitor_             = new IDMonitor();


        // コンストラクタ
        public Control_IDMonitor()
        {
            // Creates the named XAML elements that FindName and the button fields below rely on.
            InitializeComponent();
            // Window.GetWindow only finds a window once the control sits in a window's tree, so
            // the Loaded handler reads this field again.
            this.mainWindow_ = (Window_MainMonitor)Window.GetWindow(this);
            // Runs before the timer starts, so page 0 is already selected when the first tick
            // reads the selected base ID.
            this.InitializeWindow();
            this.LimitControlByRoleID(GlobalVar.MachineInfo.roleID);
            // The timer field is still null here, so MakeDispatcherTimer creates the timer and
            // starts it.
            this.MakeDispatcherTimer(ref this.dispatcherTimer_);
        }

        private void Control_IDMonitor_Loaded(object sender, RoutedEventArgs e)
        {
            // By Loaded the control is in a window, so the cast here gets the main window that the
            // menu calls need.
            this.mainWindow_ = (Window_MainMonitor)Window.GetWindow(this);
        }

        // 初期化
        private void InitializeWindow()
        {
            // Passes the page-0 button as the sender. The sender's background turns green and the
            // 64 labels show 0 to 63. The End button stays disabled until a start succeeds.
            this.ClickBaseIDButton(this.FindName("Button_BaseID_0"), 0);

            this.Button_EndIDMonitor.IsEnabled = false;
        }

        // roleIDによって、各コントロールへのアクセスを制限する
        private void LimitControlByRoleID(GlobalVar.MachineInfo.RoleID roleId)
        {
            // Both roles leave every control as it is. This only picks a case by role.
            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    break;
                case GlobalVar.MachineInfo.RoleID.CHILD:
                    break;
            }
        }


        // データを更新するためのディスパッチタイマーを作成する
        private void MakeDispatcherTimer(ref DispatcherTimer tmr)
        {
            // When passed a null timer, this creates one with a 0.3 s interval and the tick
            // handler, then starts it. When passed an existing timer, it only starts it again.
            if (tmr == null)
            {
                tmr = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                tmr.Interval = TimeSpan.FromSeconds(0.3);
                tmr.Tick += new EventHandler(this.DispatcherTimer_Tick);
            }
            tmr.Start();
        }

        // データを更新するためのディスパッチャタイム
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The repaint runs on every tick, whatever the state. Between packets it keeps showing
            // the table's last values, and it also redraws right after a page change.
            this.DisplayIDMonitor(this.baseIDButtonContainer_.GetNowChekedBaseId);

            // The FAILED and SUCCEEDED states are set off the UI thread or by the 8 s timer. This
            // switch is where they are acted on and moved on, so each outcome is handled once.
            switch (UDPState_.state_)
            {
                // A failed end goes back to IN_MONITOR. Data keeps being accepted, and
                // timeoutCount_ resumes from the value it had, because the counter only moves in
                // IN_MONITOR.
                case UDPState_.State.FAILED_ENDMONITOR:
                    this.FailedEndIDMonitor(ProgressStateCode.END_IDMONITOR_ERROR);
                    UDPState_.state_ = UDPState_.State.IN_MONITOR;
                    break;
                // Setting CLOSE stops the data timeout and makes the receive callback ignore every
                // packet.
                case UDPState_.State.SUCCEEDED_ENDMONITOR:
                    this.SucceededEndIDMonitor();
                    UDPState_.state_ = UDPState_.State.CLOSE;
                    break;


                case UDPState_.State.IN_MONITOR:
                    // Post-increment means the check fires on the 21st tick without data, about 21
                    // × 0.3 s = 6.3 s. ReceiveIDMonitorData sets the count back to 0 on every
                    // accepted "29" packet. The state leaves IN_MONITOR before the timeout dialog,
                    // so the ticks that run under it do not time out again.
                    if (this.timeoutCount_++ >= 20)   // DispatcherTimerが0.3秒ごとなので、6秒以内にIDモニタからの受信があるかどうか確認する
                    {
                        this.timeoutCount_ = 0;
                        UDPState_.state_ = UDPState_.State.CLOSE;
                        this.TimeoutedInIDMonitor();
                    }
                    break;
                // CLOSE and IN_ENDMONITOR leave timeoutCount_ untouched. During an end request the
                // 8 s timer watches instead.
                case UDPState_.State.CLOSE:
                    break;
                case UDPState_.State.IN_ENDMONITOR:
                    break;
            }
        }

        // タイムアウトでstartIDMonitorに入れなかった時の処理
        private void TimeoutedInIDMonitor()
        {
            // Called from the tick when about 6.3 s pass without a "29" packet. The state is
            // already CLOSE, and this puts the buttons back to the state before a start.
            Console.WriteLine("Call TimeoutedInIDMonitor()");

            // UDP受信ソケットを閉じる
            // ※タイムアウトして再度IDモニタ開始を行うときにUDP紐付け重複エラーを防ぐため
            if (this.udpRxClient_ != null)
            {
                this.udpRxClient_.Close();
                this.udpRxClient_ = null;
            }

            // This blocks the UI thread for 2 s. No ticks and no repaints run during that time.
            Thread.Sleep(2000);

            // This re-enables the left-side menu that the Start click disabled.
            this.mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.IDMonitor, GlobalVar.MachineInfo.roleID);

            this.Button_StartIDMonitor.IsEnabled = true;
            this.Button_EndIDMonitor.IsEnabled   = false;
            this.UpdateProgressStatus(ProgressStateCode.IN_IDMONITOR_TIMEOUT);
        }
        // IDモニタ終了レスポンスのタイムアウト用ディスパッチタイマーを作成する
        private void MakeTimeoutEndIDMonitorResponseTimer(ref DispatcherTimer tmr)
        {
            // The timer is created on the first End click and only restarted afterwards. It is
            // stopped either by its own tick or when a "2A" response arrives.
            if (tmr == null)
            {
                tmr = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                // If no response arrives within 8 s, the tick marks the end as failed.
                tmr.Interval = TimeSpan.FromSeconds(8);
                tmr.Tick += new EventHandler(this.TimeoutEndIDMonitorResponseTimer_Tick);
            }
            tmr.Start();
        }
        // IDモニタ終了レスポンスのタイムアウト
        private void TimeoutEndIDMonitorResponseTimer_Tick(object sender, EventArgs e)
        {
            // タイマーを止めてから、タイムアウトのエラーメッセージを表示する
            // The timer is stopped and the state set before the dialog. MessageBox pumps messages,
            // so this tick cannot fire again under it, and a late end response no longer counts.
            this.timeoutEndIDMonitorResponseTimer_.Stop();

            // タイムアウト用ディスパッチタイマの設定を解除して、IDモニタ終了失敗の処理をしてもらう
            UDPState_.state_ = UDPState_.State.FAILED_ENDMONITOR;

            MessageBox.Show("『IDモニタ終了』の処理をタイムアウトで中断しました。\r\nデバッグユニットの接続を確認して、再度『IDモニタ終了』を試みてください。",
                            "エラー（タイムアウト）", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // IDモニタ終了失敗の時の処理
        private void FailedEndIDMonitor(ProgressStateCode stateCode)
        {
            // Only the End button is re-enabled. The receive socket stays open, because the tick
            // returns to IN_MONITOR and monitoring goes on.
            Console.WriteLine("Call FailedEndIDMonitor()");

            // The End button was disabled on click. Enabling it here lets the user send the end
            // command again.
            this.Button_EndIDMonitor.IsEnabled = true;
            this.UpdateProgressStatus(stateCode);
        }

        // IDモニタ終了成功の時の処理
        private void SucceededEndIDMonitor()
        {
            // Called from the tick once the end response passed CRC, or at once for the child
            // role. It closes the socket so that the next start can bind port 10011 again.
            Console.WriteLine("Call SucceededEndIDMonitor()");
            // UDP受信ソケットを閉じる
            // ※再度IDモニタ開始を行うときにUDP紐付け重複エラーを防ぐため
            if (this.udpRxClient_ != null)
            {
                this.udpRxClient_.Close();
                this.udpRxClient_ = null;
            }

            Thread.Sleep(2000);

            this.mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.IDMonitor, GlobalVar.MachineInfo.roleID);

            // The End button stays disabled, since End disabled it on click. Only Start becomes
            // clickable.
            this.Button_StartIDMonitor.IsEnabled = true;
            this.UpdateProgressStatus(ProgressStateCode.END_IDMONITOR_SUCCESS);            
        }

        // IDモニタの情報を表示する
        private void DisplayIDMonitor(int baseId)
        {
            // 各I/OのStatusを表示する
            // 64個のI/Oを一括で管理
            for (int i = 0; i < 64; i++)
            {
                // Border_IDState0 to Border_IDState63 map to IDs baseId to baseId+63. For example,
                // baseId 128 colours IDs 128 to 191.
                Border border = (Border)(this.FindName("Border_IDState" + i));
                // Red wins over green: an ID with both flags set shows as disconnecting. An ID
                // with neither flag set shows white.
                if (this.idMonitor_.address_[baseId + i].IsDisconnecting)
                {
                    border.Background = new SolidColorBrush(Colors.Red);
                }
                else if (this.idMonitor_.address_[baseId + i].ExistsRegister)
                {
                    border.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    border.Background = new SolidColorBrush(Colors.White);
                }
            }
        }

        // IDモニタ開始ボタンを押したときの処理
        private void Button_StartIDMonitor_Click(object sender, RoutedEventArgs e)
        {
            // The menu stays disabled until a failure path, a timeout or a successful end
            // re-enables it.
            this.mainWindow_.DisableClickOfLeftSideMenu();

            // Disabling Start at once keeps a second click from running this sequence again while
            // the UI thread is blocked.
            this.Button_StartIDMonitor.IsEnabled = false;

            // The receive socket is bound on port 10011 before the handshake so that data the unit
            // sends right after accepting the start is not lost. The socket stays open, still
            // receiving, when the start fails.
            this.OpenUDPRxSocket();
            // A false result means a failure handler has already reset the buttons and the status.
            // The only thing left open is the receive socket.
            if (!this.StartIDMonitorOrFalse(GlobalVar.MachineInfo.roleID)) return;
            this.SucceededStartIDMonitor();
        }

        private bool StartIDMonitorOrFalse(GlobalVar.MachineInfo.RoleID roleId)
        {
            // The return value tells the caller whether to enter monitoring. Every false path
            // first calls FailedStartIDMonitor. INITIAL resets the progress bar to 0 of 10 and
            // shows it; START_IDMONITOR_BEGIN has no case of its own and only lets the display
            // refresh.
            this.UpdateProgressStatus(ProgressStateCode.INITIAL);

            this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_BEGIN);

            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_GET_IPADDRESS);
                    // The debug unit is taken to be the default gateway. An empty string is
                    // handled as "address not found" further down.
                    this.debugUnitIPv4_ = Helper.GetDefaultGatewayIPAddress();

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_SEND_END_IDMONITOR);
                    // The UDP end command is sent before the TCP start. The Sleep that follows
                    // gives the unit time to leave its earlier state, as the Japanese comment
                    // explains.
                    this.UDPTxData(SendCommand.EndIDMonitor());

                    //eDesk_DebugUnitは最大3秒InIDState判定状態が続く。判定しなければ接続エラーとなってしまう。よって、2秒待つ。
                    Thread.Sleep(2000);

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_BEFORE_CONNECT);

                    TcpClient tcpClient = null;
                    NetworkStream networkStream = null;
                    // The switch has only an empty-string case. Any other address goes on to the
                    // TCP connect.
                    switch (this.debugUnitIPv4_)
                    {
                        case "":
                            Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");
                            MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。\r\nデバッグユニットに接続してください。",
                                            "IPアドレスの取得エラー" , MessageBoxButton.OK, MessageBoxImage.Error);
                            this.FailedStartIDMonitor(ProgressStateCode.START_IDMONITOR_ERROR_BEFORE_CONNECT);
                            return false;
                    }

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_CONNECT);
                    // The helper fills tcpClient and networkStream through ref. On failure both
                    // are left as the helper leaves them, and this path returns without closing
                    // them.
                    if (!Helper.ConnectToDebugUnitOrFalse(ref tcpClient, ref networkStream, this.debugUnitIPv4_))
                    {
                        this.FailedStartIDMonitor(ProgressStateCode.START_IDMONITOR_ERROR_CONNECT);
                        return false;
                    }

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_SEND_START_IDMONITOR);
                    SendCommand.StartIDMonitor(ref networkStream);

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_WAIT_RESPONSE);
                    // The response buffer is a fixed 256 bytes. The CRC, result and command ID
                    // checks below all read this buffer after the socket is closed.
                    byte[] rcvBytes = new byte[256];
                    Helper.ReceiveResponseInTCP(ref networkStream, ref rcvBytes);

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_CLOSE_SOCKET);
                    // The TCP link is only used for this one request and response. Monitor data
                    // then arrives over UDP on port 10011.
                    Helper.CloseSocketInTCP(ref tcpClient, ref networkStream);

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_CHECK_CRC);
                    // The checks run in this order: CRC, then positive result, then command ID.
                    // Each later check relies on the bytes having passed the earlier ones.
                    if (!Helper.IsCRCMatched(ref rcvBytes))
                    {
                        MessageBox.Show("CRCの照合に失敗しました。\r\n再度『IDモニタ開始』を試みてください。", "CRC照合エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                        this.FailedStartIDMonitor(ProgressStateCode.START_IDMONITOR_ERROR_CHECK_CRC);
                        return false;
                    }

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_CHECK_RES_POSITIVE);
                    // IsResponsePositive returns an int; 0 means positive. Any other value fails
                    // without a message box and shows "接続に失敗しました".
                    if (Helper.IsResponsePositive(ref rcvBytes) != 0)
                    {
                        this.FailedStartIDMonitor(ProgressStateCode.START_IDMONITOR_ERROR_CHECK_RES_POSITIVE);
                        return false;
                    }

                    this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_CHECK_ID);
                    // A command ID mismatch is reported as a missing operating right, and the user
                    // is told to join again.
                    if (!Helper.IsCommandIDMatched(ref rcvBytes))
                    {
                        MessageBox.Show("操作権限がありません。\r\n再度『参加する』からやり直してください。", "操作権限エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                        this.FailedStartIDMonitor(ProgressStateCode.START_IDMONITOR_ERROR_CHECK_ID);
                        return false;
                    }

                    break;
                // The child role makes no network exchange here. It returns true, so the caller
                // enters IN_MONITOR and waits for UDP data on the socket already bound.
                case GlobalVar.MachineInfo.RoleID.CHILD:
                    break;
            }
            return true;
        }

        // IDモニタ開始失敗の時の処理
        private void FailedStartIDMonitor(ProgressStateCode stateCode)
        {
            // This undoes what the Start click disabled: the menu and the Start button. The status
            // label then shows the failure text for stateCode.
            this.mainWindow_.UpdateClickableOfLeftSideMenu(MonitorType.IDMonitor, GlobalVar.MachineInfo.roleID);

            this.Button_StartIDMonitor.IsEnabled = true;

            this.UpdateProgressStatus(stateCode);
        }

        // IDモニタ開始成功の時の処理
        private void SucceededStartIDMonitor()
        {
            // IN_MONITOR is set before the 2 s sleep. The receive callback accepts "29" packets
            // from this point, while the UI thread is still blocked.
            UDPState_.state_ = UDPState_.State.IN_MONITOR;
            Thread.Sleep(2000);

            this.Button_EndIDMonitor.IsEnabled = true;

            this.UpdateProgressStatus(ProgressStateCode.START_IDMONITOR_SUCCESS);
        }

        /// <summary>
        /// Progress steps for the start and end sequences, plus timeout. Each value that has a case
        /// in UpdateProgressStatus sets the progress bar value, the label text or both.
        /// </summary>
        private enum ProgressStateCode
        {
            INITIAL,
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
            START_IDMONITOR_CHECK_RES_POSITIVE,
            START_IDMONITOR_CHECK_ID,
            START_IDMONITOR_SUCCESS,

            START_IDMONITOR_ERROR_BEFORE_CONNECT,
            START_IDMONITOR_ERROR_CONNECT,
            START_IDMONITOR_ERROR_CHECK_CRC,
            START_IDMONITOR_ERROR_CHECK_RES_POSITIVE,
            START_IDMONITOR_ERROR_CHECK_ID,


            END_IDMONITOR_STATE0,
            END_IDMONITOR_STATE1,
            END_IDMONITOR_STATE2,
            END_IDMONITOR_STATE3,
            END_IDMONITOR_SUCCESS,
            END_IDMONITOR_ERROR,


            IN_IDMONITOR_TIMEOUT,
        }
        // プログレスバー、ステータスを更新
        private void UpdateProgressStatus(ProgressStateCode stateCode)
        {
            // Sets the bar and label for one step. The empty Dispatcher.Invoke at Background
            // priority at the end lets queued work of higher priority, such as layout and
            // rendering, run first. So each step shows on screen even while the caller keeps the
            // UI thread busy with sleeps and blocking network calls.
            switch (stateCode)
            {
                case ProgressStateCode.INITIAL:
                    // Maximum 10 is the scale the step values below use: start steps go up to 9,
                    // and the end path jumps from 2 to 9.
                    this.ProgressBar_Status.Minimum = 0;
                    this.ProgressBar_Status.Maximum = 10;
                    this.ProgressBar_Status.Value   = 0;
                    this.ProgressBar_Status.Visibility = Visibility.Visible;
                    this.Label_Status.Content = "";
                    break;
                case ProgressStateCode.CLOSE:
                    this.ProgressBar_Status.Minimum = 0;
                    this.ProgressBar_Status.Maximum = 10;
                    this.ProgressBar_Status.Value   = 0;
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    break;
                case ProgressStateCode.START_IDMONITOR_GET_IPADDRESS:                                                                
                    this.ProgressBar_Status.Value       = 1;
                    this.Label_Status.Content           = "IPアドレスを取得しています";
                    this.Label_Status.FontWeight        = FontWeights.Normal;
                    this.Label_Status.Foreground        = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_SEND_END_IDMONITOR:
                    this.ProgressBar_Status.Value       = 2;
                    this.Label_Status.Content           = "IDモニタ終了中";
                    this.Label_Status.FontWeight        = FontWeights.Normal;
                    this.Label_Status.Foreground        = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_BEFORE_CONNECT:                    
                    this.ProgressBar_Status.Value       = 3;
                    this.Label_Status.Content           = "IDモニタ開始準備中です";
                    this.Label_Status.FontWeight        = FontWeights.Normal;
                    this.Label_Status.Foreground        = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_CONNECT:
                    this.ProgressBar_Status.Value       = 4;
                    this.Label_Status.Content           = "デバッグユニットに接続しています";
                    this.Label_Status.FontWeight        = FontWeights.Normal;
                    this.Label_Status.Foreground        = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_SEND_START_IDMONITOR:
                    this.ProgressBar_Status.Value       = 5;
                    this.Label_Status.Content           = "IDモニタ開始処理中です(1)";
                    this.Label_Status.FontWeight        = FontWeights.Normal;
                    this.Label_Status.Foreground        = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_WAIT_RESPONSE:
                    this.ProgressBar_Status.Value       = 6;
                    this.Label_Status.Content           = "IDモニタ開始処理中です(2)";
                    this.Label_Status.FontWeight        = FontWeights.Normal;
                    this.Label_Status.Foreground        = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_CLOSE_SOCKET:
                    this.ProgressBar_Status.Value       = 7;
                    this.Label_Status.Content           = "IDモニタ開始処理中です(3)";
                    this.Label_Status.FontWeight        = FontWeights.Normal;
                    this.Label_Status.Foreground        = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_CHECK_CRC:
                    // Both CRC and result checks show 8, so the bar does not move between these
                    // two steps. Only the label text changes.
                    this.ProgressBar_Status.Value = 8;
                    this.Label_Status.Content = "IDモニタ開始処理中です(4)";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_CHECK_RES_POSITIVE:
                    this.ProgressBar_Status.Value = 8;
                    this.Label_Status.Content = "IDモニタ開始処理中です(5)";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_CHECK_ID:
                    this.ProgressBar_Status.Value = 9;
                    this.Label_Status.Content = "IDモニタ開始処理中です(6)";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_SUCCESS:
                    // Success hides the bar and shows the monitoring label in bold green. The
                    // error cases below also hide the bar, but with normal black text.
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    this.Label_Status.Content = "IDモニタ中";
                    this.Label_Status.FontWeight = FontWeights.Bold;
                    this.Label_Status.Foreground = Brushes.Green;
                    break;
                case ProgressStateCode.START_IDMONITOR_ERROR_BEFORE_CONNECT:
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    this.Label_Status.Content = "IPアドレスの取得に失敗しました";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_ERROR_CONNECT:
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    this.Label_Status.Content = "接続に失敗しました";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_ERROR_CHECK_CRC:
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    this.Label_Status.Content = "CRCの照合に失敗しました";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_ERROR_CHECK_RES_POSITIVE:
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    this.Label_Status.Content = "接続に失敗しました";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.START_IDMONITOR_ERROR_CHECK_ID:
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    this.Label_Status.Content = "参加権限がありません。再度『参加する』からやり直してください";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;


                case ProgressStateCode.END_IDMONITOR_STATE0:
                    this.ProgressBar_Status.Value = 1;
                    this.Label_Status.Content = "IDモニタを終了します";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.END_IDMONITOR_STATE1:
                    this.ProgressBar_Status.Value = 2;
                    this.Label_Status.Content = "IDモニタ終了処理中です(1)";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.END_IDMONITOR_STATE2:
                    this.ProgressBar_Status.Value = 3;
                    this.Label_Status.Content = "IDモニタ終了処理中です(2)";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.END_IDMONITOR_STATE3:
                    this.ProgressBar_Status.Value = 9;
                    this.Label_Status.Content = "IDモニタ終了処理中です(3)";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.END_IDMONITOR_SUCCESS:
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    this.Label_Status.Content = "IDモニタを終了しました";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
                case ProgressStateCode.END_IDMONITOR_ERROR:
                    this.ProgressBar_Status.Visibility = Visibility.Hidden;
                    this.Label_Status.Content = "IDモニタの終了に失敗しました";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;


                // A modal message box is shown before the label changes. The progress bar's
                // visibility is left as it was.
                case ProgressStateCode.IN_IDMONITOR_TIMEOUT:
                    System.Windows.MessageBox.Show("タイムアウトしました。", "受信タイムアウト", MessageBoxButton.OK);
                    this.Label_Status.Content = "タイムアウトしました";
                    this.Label_Status.FontWeight = FontWeights.Normal;
                    this.Label_Status.Foreground = Brushes.Black;
                    break;
            }

            // プログレスバー、ステータスを更新
            this.Dispatcher.Invoke((Action)(() => {; }), DispatcherPriority.Background, null);
        }

        // 指定したデータをデバッグユニットへ送信する
        private void UDPTxData(byte[] sendBytes)
        {
            // One UdpClient is reused for every send. It is created on first use and never bound
            // to a fixed local port here.
            if (this.udpTxClient_ == null)
            {
                this.udpTxClient_ = new UdpClient();
            }

            // The send is asynchronous to port 10020 on debugUnitIPv4_. The client is passed as
            // state so that the callback can end the same operation.
            this.udpTxClient_.BeginSend(sendBytes, sendBytes.Length, this.debugUnitIPv4_, 10020, new AsyncCallback(this.SendCallback), this.udpTxClient_);
        }
        // データ送信後の動作
        private void SendCallback(IAsyncResult ar)
        {
            // This runs off the UI thread. Send errors are only logged; nothing reports them to
            // the UI or changes the state.
            UdpClient client = (UdpClient)ar.AsyncState;
            try
            {
                client.EndSend(ar);
            }
            catch (SocketException ex)
            {
                Console.WriteLine("送信エラー({0}/{1})", ex.Message, ex.ErrorCode);
            }
            catch (ObjectDisposedException)
            {
                //Socketが閉じられた後はここに来る
                Console.WriteLine("Socketは閉じられています。");
            }
        }

        // UDP受信ポートを開く
        private void OpenUDPRxSocket()
        {
            // With a socket already open this does nothing, so a start after a failed start reuses
            // the socket and its pending receive.
            if (this.udpRxClient_ == null)
            {
                // Binding to any local address on 10011 means data from any sender on that port
                // reaches ReceiveCallback.
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 10011);
                this.udpRxClient_ = new UdpClient(endPoint);

                // A socket left open by a failed start is still receiving, so only a new one
                // starts a receive.
                this.udpRxClient_.BeginReceive(new AsyncCallback(this.ReceiveCallback), this.udpRxClient_);
            }
        }
        // データ受信後の動作
        private void ReceiveCallback(IAsyncResult ar)
        {
            // This runs on a thread-pool thread for each datagram. Each call ends one receive and,
            // on most paths, starts the next, so exactly one receive is pending at a time.
            UdpClient client = (UdpClient)ar.AsyncState;
            IPEndPoint remoteEP = null;

            byte[] rcvBytes;

            try
            {
                //非同期受信を終了する
                rcvBytes = client.EndReceive(ar, ref remoteEP);
            }
            catch (SocketException ex)
            {
                // Every SocketException is logged. Only error code 10054 re-arms the receive; any
                // other code returns and leaves no receive pending on this socket.
                Console.WriteLine("受信エラー({0}/{1})", ex.Message, ex.ErrorCode);
                if (ex.ErrorCode == 10054)
                {
                    //ここに来ることがたまにある
                    //もう一度受信を開始する
                    Console.WriteLine("ErrorTrap: 10054");
                    client.BeginReceive(new AsyncCallback(this.ReceiveCallback), client);
                    return;
                }
                //ソケットは閉じられていないから、ReceiveCallbackを再度呼び出す必要はない
                return;
            }
            catch (ObjectDisposedException)
            {
                /// 自機(children)が control -> IDMonitor を2連続で数秒以内の操作をした場合を想定。
                /// EndIDMonitorResponseのタイムアウトにより一度閉じたUDPソケットを、参加ボタンでIDMonitor開始する際に再度開きなおす。
                /// その後に、EndIDMonitorResponseの遅れて受信したときにここに入ってくる。
                Console.WriteLine("UDP Socketはすでに閉じられています。");
                // The start has already opened its own socket, or will. The stale callback returns
                // without touching the socket field or the state, so port 10011 stays free once
                // the UI thread has closed it.
                return;
            }

            // The packet is only dispatched by state. In CLOSE, FAILED or SUCCEEDED it is dropped,
            // but the receive is still re-armed below.
            switch(UDPState_.state_)
            {
                case UDPState_.State.IN_MONITOR:
                    // Bytes 3 and 4 hold the command as ASCII. The length test makes sure index 4
                    // exists before it is read.
                    if (rcvBytes.Length > 4 && rcvBytes[3] == '2' && rcvBytes[4] == '9')
                    {
                        this.ReceiveIDMonitorData(ref rcvBytes);
                    }
                    break;
                case UDPState_.State.IN_ENDMONITOR:
                    // Only a "2A" packet counts as the end response. Any other packet during
                    // IN_ENDMONITOR is dropped while the 8 s timer keeps running.
                    if (rcvBytes.Length > 4 && rcvBytes[3] == '2' && rcvBytes[4] == 'A')
                    {
                        this.timeoutEndIDMonitorResponseTimer_.Stop();
                        this.ReceiveEndIDMonitorResponse(ref rcvBytes);
                        // After a successful end, returning here skips the re-arm below, so this
                        // socket receives nothing more; a later start opens a new one once the
                        // socket has been closed. A response whose CRC failed returns to
                        // monitoring, so receiving goes on for the data and the retried end.
                        if (UDPState_.state_ == UDPState_.State.SUCCEEDED_ENDMONITOR)
                            return;
                    }
                    break;
            }

            //もう一度受信を開始する
            client.BeginReceive(new AsyncCallback(this.ReceiveCallback), client);
        }
        // IDモニタのデータを受信したときのデータ処理
        private void ReceiveIDMonitorData(ref byte[] rcvBytes)
        {
            // IDモニタのデータ受信に成功している(0x29のコマンドを受信した)ので、timeoutCount_を0にする
            this.timeoutCount_ = 0;

            // The CRC covers every byte after the first. A zero result from CRCBytes is taken as a
            // match. The timeout counter was reset above this check, so even a packet that fails
            // CRC here still counts as activity.
            byte[] checkCRCBytes = new byte[rcvBytes.Length - 1];
            Array.Copy(rcvBytes, 1, checkCRCBytes, 0, rcvBytes.Length - 1);

            // A packet that fails CRC leaves the address table unchanged. The display keeps its
            // earlier values.
            if (CRC16_CCITT_kermit.CRCBytes(checkCRCBytes) != 0)
            {
                Console.WriteLine("CRC ERROR: ReceiveIOMonitorData()");
                return;
            }

            // Eleven bytes is the header size: the data length sits at bytes 7 to 10, and the flag
            // data starts at byte 11.
            if (rcvBytes.Length < 11)
            {
                Console.WriteLine("DATA LENGTH ERROR: ReceiveIDMonitorData()");
                return;
            }

            // データ長以降をセットする
            // DATA LENGTH(2バイト)
            string asciiLengthStr = new string(new char[] { (char)rcvBytes[7], (char)rcvBytes[8], (char)rcvBytes[9], (char)rcvBytes[10] });
            Int32 length;
            // The length is four ASCII hex digits. For example, "0100" gives 256, so each flag
            // block is 128 bytes and the packet must hold at least 11 + 256 = 267 bytes. An odd
            // length rounds down: 5 gives blocks of 2 bytes.
            if (!Int32.TryParse(asciiLengthStr, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out length)
                || length < 0
                || 11 + (length / 2) * 2 > rcvBytes.Length)
            {
                Console.WriteLine("DATA LENGTH ERROR: ReceiveIDMonitorData()");
                return;
            }

            // 登録状態
            byte[] existsRegisters = new byte[length / 2];
            // The second block follows the first directly, so the disconnection flags start at
            // byte 11 + length/2.
            byte[] isDisconnections = new byte[length / 2];

            // The registration block starts at byte 11. The bound check above guarantees that both
            // copies stay inside rcvBytes.
            Array.Copy(rcvBytes, 11, existsRegisters, 0, length / 2);
            Array.Copy(rcvBytes, 11 + existsRegisters.Length, isDisconnections, 0, length / 2);

            // Each byte supplies four IDs from its low four bits, bit 0 first; the upper four bits
            // are ignored. For example, 0x05 at the first byte sets IDs 0 and 2 and clears IDs 1
            // and 3.
            int nowSetIndex = 0;
            byte[] Masks = new byte[]
            {
                0x01,
                0x02,
                0x04,
                0x08
            };

            // 128 bytes fill exactly 512 IDs. Further bytes are skipped by the nowSetIndex bound,
            // and a shorter block leaves the higher IDs with their earlier values.
            for (int i = 0; i < existsRegisters.Length; ++i)
            {
                for (int j = 0; j < Masks.Length && nowSetIndex < this.idMonitor_.address_.Length; ++j)
                {
                    if ((existsRegisters[i] & Masks[j]) != 0)
                    {
                        this.idMonitor_.address_[nowSetIndex++].ExistsRegister = true;
                    }
                    else
                    {
                        this.idMonitor_.address_[nowSetIndex++].ExistsRegister = false;
                    }
                }
            }

            // Restarting at 0 aligns the disconnection bits with the same IDs as the registration
            // bits.
            nowSetIndex = 0;
            for (int i = 0; i < isDisconnections.Length; ++i)
            {
                for (int j = 0; j < Masks.Length && nowSetIndex < this.idMonitor_.address_.Length; ++j)
                {
                    if ((isDisconnections[i] & Masks[j]) != 0)
                    {
                        this.idMonitor_.address_[nowSetIndex++].IsDisconnecting = true;
                    }
                    else
                    {
                        this.idMonitor_.address_[nowSetIndex++].IsDisconnecting = false;
                    }
                }
            }
        }
        // IDモニタ終了コマンドのレスポンスを受信したときのデータ処理
        private void ReceiveEndIDMonitorResponse(ref byte[] rcvBytes)
        {
            Console.WriteLine("IDモニタ終了コマンドのレスポンスを受信しました。");
            // The response uses the same CRC rule as the data packets: every byte after the first,
            // with zero taken as a match. The result is only recorded in the shared state, and the
            // next UI tick acts on it.
            byte[] checkCRCBytes = new byte[rcvBytes.Length - 1];
            Array.Copy(rcvBytes, 1, checkCRCBytes, 0, rcvBytes.Length - 1);

            if (CRC16_CCITT_kermit.CRCBytes(checkCRCBytes) != 0)
            {
                MessageBox.Show("レスポンスのCRCの照合に失敗しました。\r\n再度『IDモニタ終了』を試みてください。", "CRC照合エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                Console.WriteLine("CRC ERROR: ReceiveEndIDMonitorResponse()");
                // FAILED makes the next tick re-enable End and go back to IN_MONITOR. The callback
                // then keeps receiving, so the user can retry the end.
                UDPState_.state_ = UDPState_.State.FAILED_ENDMONITOR;
                return;
            }
            Console.WriteLine("IDモニタ終了コマンドのレスポンスのCRC照合に成功しました。");
            // SUCCEEDED makes ReceiveCallback return without re-arming. The tick then closes the
            // socket and sets CLOSE.
            UDPState_.state_ = UDPState_.State.SUCCEEDED_ENDMONITOR;
        }
        /// <summary>
        /// IDモニタ終了ボタンを押したときに呼ばれるイベント
        /// </summary>
        private void Button_EndIDMonitor_Click(object sender, RoutedEventArgs e)
        {
            // End is disabled at once and stays so until the tick handles a failure. After success
            // only Start is enabled again.
            this.Button_EndIDMonitor.IsEnabled = false;
            this.ClickEndIDMonitorButton(GlobalVar.MachineInfo.roleID);
        }
        //IDモニタ終了ボタンを押した時の処理
        private void ClickEndIDMonitorButton(GlobalVar.MachineInfo.RoleID roleId)
        {
            // Shows the bar at 0 of 10 and then step 1, for both roles.
            this.UpdateProgressStatus(ProgressStateCode.INITIAL);
            this.UpdateProgressStatus(ProgressStateCode.END_IDMONITOR_STATE0);
            switch (roleId)
            {
                case GlobalVar.MachineInfo.RoleID.PARENT:
                    // The order matters: the state is set to IN_ENDMONITOR before the timer starts
                    // and the command is sent. A fast "2A" response must find the callback already
                    // expecting it.
                    this.UpdateProgressStatus(ProgressStateCode.END_IDMONITOR_STATE1);

                    /**
                     * udpRxClient_
                     * ここを閉じると、UDPで受信を行えなくなり、IDモニタ終了後にIDモニタ開始を行うことができなくなる。
                     */
                    UDPState_.state_ = UDPState_.State.IN_ENDMONITOR;
                    // The first call creates the 8 s timer; later calls only restart it. A new
                    // request therefore gets a full 8 s.
                    this.MakeTimeoutEndIDMonitorResponseTimer(ref this.timeoutEndIDMonitorResponseTimer_);

                    this.UpdateProgressStatus(ProgressStateCode.END_IDMONITOR_STATE3);
                    // The end command goes to the same host and port as the one sent during start,
                    // through the shared UDP client.
                    this.UDPTxData(SendCommand.EndIDMonitor());
                    break;
                case GlobalVar.MachineInfo.RoleID.CHILD: // client side
                    // The child role sends nothing. The next tick runs the success path, which
                    // closes the receive socket and sets CLOSE.
                    UDPState_.state_ = UDPState_.State.SUCCEEDED_ENDMONITOR;
                    break;
            }
        }


        /// <summary>
        /// Each page button passes its own fixed base ID. The eight handlers differ only in that
        /// number.
        /// </summary>
        private void Button_BaseID_0_Click(object sender, RoutedEventArgs e)
        {
            this.ClickBaseIDButton(sender, e, 0);
        }
        private void Button_BaseID_64_Click(object sender, RoutedEventArgs e)
        {
            this.ClickBaseIDButton(sender, e, 64);
        }
        private void Button_BaseID_128_Click(object sender, RoutedEventArgs e)
        {
            this.ClickBaseIDButton(sender, e, 128);
        }
        private void Button_BaseID_192_Click(object sender, RoutedEventArgs e)
        {
            this.ClickBaseIDButton(sender, e, 192);
        }
        private void Button_BaseID_256_Click(object sender, RoutedEventArgs e)
        {
            this.ClickBaseIDButton(sender, e, 256);
        }
        private void Button_BaseID_320_Click(object sender, RoutedEventArgs e)
        {
            this.ClickBaseIDButton(sender, e, 320);
        }
        private void Button_BaseID_384_Click(object sender, RoutedEventArgs e)
        {
            this.ClickBaseIDButton(sender, e, 384);
        }

        private void Button_BaseID_448_Click(object sender, RoutedEventArgs e)
        {
            this.ClickBaseIDButton(sender, e, 448);
        }

        /// <summary>
        /// eDesk_DebugUnitのI/O割付けボタン(_0_等)をクリックしたときのパネル表示更新
        /// </summary>
        private void ClickBaseIDButton(object sender, RoutedEventArgs e, int baseId)
        {
            // The sender must be the button for baseId, because it is the one painted green. The
            // other seven are found by the name pattern Button_BaseID_ plus their base ID.
            Button button = (Button)sender;
            
            // 押したbuttonが選択中の場合は、何もしない
            if (this.baseIDButtonContainer_.baseIDButton_[baseId].IsChecked) return;

            // 登録ボタンを全て調べて、当てはまるIDのみ選択中にする
            int[] arr = new int[] { 0, 64, 128, 192, 256, 320, 384, 448 }; // max
            // Exactly one entry ends up checked, which GetNowChekedBaseId relies on. A click on
            // the page already selected returned early above, and changed nothing.
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == baseId)
                {
                    // 今クリックしたボタンのみ選択中にする
                    this.baseIDButtonContainer_.baseIDButton_[baseId].IsChecked = true;
                    button.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    this.baseIDButtonContainer_.baseIDButton_[arr[i]].IsChecked = false;
                    Button buttonIO = (Button)(this.FindName("Button_BaseID_" + arr[i]));
                    buttonIO.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }

            // パネルの64個の配列に数をセットする
            for (int i = 0; i < 64; i++)
            {
                // TextBlock_IDState0 to 63 get the absolute ID numbers. For example, baseId 192
                // labels them 192 to 255, matching the cells DisplayIDMonitor colours from
                // address_[192] to address_[255].
                TextBlock textBlock = (TextBlock)(this.FindName("TextBlock_IDState" + i));
                textBlock.Text = (baseId + i).ToString();
            }
        }


        /// <summary>
        /// This is the same selection logic as the three-argument overload, without the event args.
        /// InitializeWindow uses it to select page 0 when no click event exists.
        /// </summary>
        private void ClickBaseIDButton(object sender, int baseId)
        {
            // The caller must pass the button that belongs to baseId. InitializeWindow looks it up
            // by name.
            Button button = (Button)sender;

            // 押したbuttonが選択中の場合は、何もしない
            if (this.baseIDButtonContainer_.baseIDButton_[baseId].IsChecked) return;

            // 登録ボタンを全て調べて、当てはまるIDのみ選択中にする
            int[] arr = new int[] { 0, 64, 128, 192, 256, 320, 384, 448 }; // max
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == baseId)
                {
                    // 今クリックしたボタンのみ選択中にする
                    this.baseIDButtonContainer_.baseIDButton_[baseId].IsChecked = true;
                    button.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    this.baseIDButtonContainer_.baseIDButton_[arr[i]].IsChecked = false;
                    Button buttonIO = (Button)(this.FindName("Button_BaseID_" + arr[i]));
                    buttonIO.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }

            // パネルの64個の配列に数をセットする
            for (int i = 0; i < 64; i++)
            {
                // These labels only change on a page change. DisplayIDMonitor then recolours the
                // cells on the next tick.
                TextBlock textBlock = (TextBlock)(this.FindName("TextBlock_IDState" + i));
                textBlock.Text = (baseId + i).ToString();
            }
        }
    }
}
