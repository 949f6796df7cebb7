/*
 * An I/O monitor window for a debug unit. A parent starts monitoring over TCP. UDP frames on port
 * 10011 are then parsed on a socket thread into a 512-point ON table, and a 0.3 s UI timer paints
 * the 64 points chosen by the base buttons, along with their hex words. The static UDPState_ value
 * links the two threads: the socket callback records end results and the timer acts on them,
 * closing the socket on success. A parent can also choose a base address and force up to 32
 * outputs, sent by UDP to port 10020 of the gateway address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using TorvaLin;


using GlobalVar;

using System.Net;
using System.Net.Sockets;


namespace TorvaLin
{
    /// <summary>
    /// Window_IOMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class Window_IOMonitor : Window
    {

        #region Constructor

        /// <summary>
        /// Order matters here. InitializeWindow checks base 0 before the timer starts, so the first
        /// tick already has a checked base. Later clicks only move the check, so GetNowChekedBaseId
        /// no longer returns -1.
        /// </summary>
        public Window_IOMonitor()
        {
            this.InitializeComponent();

            // Initialize this window
            InitializeWindow();


            // Behave Child or Parent
            LimitControlByRoleID(GlobalVar.MachineInfo.roleID);

            // Start DispatcherTimer
            MakeDispatcherTimer(ref dispatcherTimer_);

        }

        #endregion Constructor

        #region Member Variales

        /**
         * UdpClient Object
         */
        UdpClient udpClient_ = null;

        /*
         * Receive Data States Enum
         */
        public static class UDPState_
        {
            /// <summary>
            /// The normal path is CLOSE, then IN_MONITOR after a successful start, then
            /// IN_ENDMONITOR once a parent sends the end command. It ends in SUCCEEDED_ENDMONITOR
            /// or FAILED_ENDMONITOR. The timer tick turns SUCCEEDED into CLOSE and FAILED back into
            /// IN_MONITOR.
            /// </summary>
            public enum State
            {
                CLOSE,                     // UDPは閉じられている
                IN_MONITOR,                // I/Oモニタ開始・実行状態
                IN_ENDMONITOR,             // I/Oモニタ終了のための通信状態
                SUCCEEDED_ENDMONITOR,      // I/Oモニタ終了のための通信に成功した状態
                FAILED_ENDMONITOR          // I/Oモニタ終了のための通信に失敗した状態
            }

            /// <summary>
            /// Static, so one value is shared by every instance of this window and keeps its value
            /// after a window closes. It starts as CLOSE, the first enum member. Both the UI thread
            /// and the socket callback thread write it.
            /// </summary>
            public static State state_;

        }

        /**
         * DispatcherTimer Object
         */
        DispatcherTimer dispatcherTimer_ = null;


        /*
        * for parent
        */

        // Base I/O Button
        BaseIOButtonContainer baseIOButtonContainer_ = new BaseIOButtonContainer();

        // Force Out Button
        ForceOutButtonContainer forceOutButtonContainer_ = new ForceOutButtonContainer();

        // I/O Monitor
        IOMonitor ioMonitor_ = new IOMonitor();

        // Timeout of EndIOMonitorResponseTimer
        DispatcherTimer timeoutEndIOMonitorResponseTimer_ = null;

        // デバッグユニットのIPv4アドレスを格納する
        string debugUnitIPv4_ = null;

        #endregion Member Variables

        #region Internal Class

        
        /*
         * for parent
         */


        // Manage the status of BaseIOButton
        // Only single button is able to do be pressed
        class BaseIOButtonContainer
        {
            /// <summary>
            /// Eight base buttons keyed by their first point, each covering 64 of the 512 points.
            /// ClickBaseIOButton keeps exactly one of them checked.
            /// </summary>
            public Dictionary<int, BaseIOButton> baseIOButton_ = new Dictionary<int, BaseIOButton>();

            public BaseIOButtonContainer()
            {
                int[] keys = { 0, 64, 128, 192, 256, 320, 384, 448 };       // id: 0 ~ 511

                foreach (var key in keys)
                {
                    this.baseIOButton_[key] = new BaseIOButton(key);
                }

            }

            /// <summary>
            /// Holds one base button's checked flag and its immutable first point.
            /// </summary>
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
                    set
                    {
                        isChecked_ = value;
                    }
                }

                public int GetBaseId
                {
                    get { return baseId_; }
                }
            }

            // 現在チェックされているBase IDを返す
            public int GetNowChekedBaseId
            {
                // Scans the keys in ascending order and returns the first checked one. It returns
                // -1 only when nothing is checked.
                get
                {
                    int[] keys = { 0, 64, 128, 192, 256, 320, 384, 448 };
                    foreach (var key in keys)
                    {
                        if (this.baseIOButton_[key].IsChecked)
                        {
                            return this.baseIOButton_[key].GetBaseId;
                        }
                    }

                    // チェックされているボタンを1つも発見できなければ、-1を返す。
                    return -1;
                }
            }
        }


        // Manage the status of ForceOutButton
        // Multiple buttons are able to do be pressed
        class ForceOutButtonContainer
        {
            /// <summary>
            /// True while force output is on. Only then does a force-button click send a new mask
            /// to the unit.
            /// </summary>
            private bool isForcedOutputtable_;

            // Manage the status of ForceOutButtons
            public Dictionary<int, ForceOutButton> forceOutButton_ = new Dictionary<int, ForceOutButton>();

            // Manage Address Setting
            public AddressSetting addressSetting_ = new AddressSetting();

            // 強制出力ボタンの押下情報
            public byte[] forceOutBytes_ = new byte[4];

            public ForceOutButtonContainer()
            {

                // Class of ForceOut's Initalization
                this.isForcedOutputtable_ = false;

                // Byte Inintialization
                for (var i = 0; i < this.forceOutBytes_.Length; i++)
                {
                    this.forceOutBytes_[i] = 0x00;
                }


                // Make ForceOut Classes
                for (var i = 0; i < 32; i++)
                {
                    // Keys 0 to 31 match the button ids and the bit numbers of forceOutBytes_.
                    forceOutButton_[i] = new ForceOutButton(i);
                }

                // AddressSetting Class: See ctor in AddressSetting Class

            }


            public bool IsForcedOutputtable
            {
                get { return isForcedOutputtable_; }
                set
                {
                    isForcedOutputtable_ = value;
                }
            }

            // Use when clicking ForceOut Start Button
            public byte[] GetForceOutBytes
            {
                // Returns the stored array itself, not a copy, so changes made by a caller alter
                // the mask.
                get
                {
                    return this.forceOutBytes_;
                }
            }

            /// <summary>
            /// Keeps forceOutBytes_ as a 32-bit mask: bit id mod 8 of byte id / 8. Setting adds the
            /// bit. Clearing adds (byte)-bit, which wraps modulo 256 and so subtracts it. Example:
            /// byte 0 is 0x06 and id 2 is cleared, so bit is 4, (byte)-4 is 252, and 6 + 252 = 258
            /// is stored as 2. This holds only when isChecked is the opposite of the current flag,
            /// as ClickForceOut and ForceOutAllClear pass it.
            /// </summary>
            public void UpdateForceOutButton(int id, bool isChecked)
            {
                // An id outside 0 to 31 throws here from the dictionary lookup, before any byte
                // changes.
                this.forceOutButton_[id].IsChecked = isChecked;


                // 4バイト分をupdateする
                byte bit = 0x00;

                switch (id)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        // Math.Pow returns a double; the largest value, 2^7 = 128, still fits the
                        // byte cast. Example: id 5 gives 32 in byte 0.
                        bit = (byte)Math.Pow(2, id);
                        this.forceOutBytes_[0] += (isChecked == true) ? bit : (byte)-bit;
                        break;


                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                        // Example: id 10 gives 2^(10 - 8) = 4 in byte 1; bytes 2 and 3 below work
                        // the same way.
                        bit = (byte)Math.Pow(2, id - 8);
                        this.forceOutBytes_[1] += (isChecked == true) ? bit : (byte)-bit;
                        break;


                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                        bit = (byte)Math.Pow(2, id - 16);
                        this.forceOutBytes_[2] += (isChecked == true) ? bit : (byte)-bit;
                        break;


                    case 24:
                    case 25:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                    case 30:
                    case 31:
                        bit = (byte)Math.Pow(2, id - 24);
                        this.forceOutBytes_[3] += (isChecked == true) ? bit : (byte)-bit;
                        break;

                }

            }


            /// <summary>
            /// One force button's flag. MakeForceData reads these flags directly instead of
            /// forceOutBytes_.
            /// </summary>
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
                    set
                    {
                        isChecked_ = value;
                    }
                }

                // FrocOutButtonのIDを返す
                // Update処理の際に必要なため
                public int GetID
                {
                    get { return id_; }
                }

            }


            // AddressSetting
            public class AddressSetting
            {
                /// <summary>
                /// Sum of the checked weights 32, 64, 128 and 256, so it ranges from 0 to 480.
                /// </summary>
                private int baseAddress_;

                public AddressSetting()
                {
                    // Initialize
                    this.baseAddress_ = 0x0000;
                }

                public int GetBaseAddress
                {
                    get { return baseAddress_; }
                }

                /// <summary>
                /// Keys equal the weights, so ClickButtonAddress passes the weight itself as the
                /// key.
                /// </summary>
                public Dictionary<int, Address> address_ = new Dictionary<int, Address>()
                {
                    { 32, new Address(32) },
                    { 64, new Address(64) },
                    { 128, new Address(128) },
                    { 256, new Address(256) }
                };


                // チェック状態が変化した場合にのみ、ベースアドレスを更新することを前提としている。
                public void UpdateBaseAddress(int id, bool isChecked)
                {
                    // Update merely isChecked_
                    // * id_ is immutable.
                    this.address_[id].IsChecked = isChecked;


                    // Update Base Address if isChecked
                    if (isChecked == true)
                    {
                        // Example: with 32 checked the base is 32; checking 128 makes it 160, and
                        // unchecking 32 then leaves 128.
                        this.baseAddress_ += id;
                        return;
                    }

                    // Update Base Address if is not isChecked
                    baseAddress_ -= id;


                }


                // Value + isChecked
                public class Address
                {
                    private bool isChecked_;
                    private int id_;

                    public Address(int num)
                    {
                        this.isChecked_ = false;
                        this.id_ = num;
                    }

                    public bool IsChecked
                    {
                        get { return isChecked_; }
                        set
                        {
                            isChecked_ = value;
                        }
                    }

                    public int Value
                    {
                        get { return id_; }
                    }

                }

            }
        }


        
        // I/Oモニタ内で使用
        class IOMonitor
        {
            /// <summary>
            /// 512 points, matching eight bases of 64 points each.
            /// </summary>
            private const int ADDR_MAX = 512;

            /// <summary>
            /// Indexed by point number. The socket thread writes it and the UI timer reads it, both
            /// under a lock on this IOMonitor object.
            /// </summary>
            public IOAddress[] address_ = new IOAddress[ADDR_MAX];

            // ctor:
            public IOMonitor()
            {
                // Every slot is filled at construction, so reads never see a null entry.
                for (int i = 0; i < this.address_.Length; i++)
                {
                    this.address_[i] = new IOAddress();
                }
            }


            // IOモニタの更新
            // * I/Oモニタでは、"ON状態"のデータのみ受信するため、
            // * 貼り付き、すなわち、"ON"になったアドレスが"ON"のまま更新されず、
            // * "OFF"状態のアドレスが、あたかも、"OFF"状態になったように結果として見えてしまうのを防ぐ。
            public void RefreshAddress()
            {
                for (var i = 0; i < ADDR_MAX; i++)
                {
                    this.address_[i].IsON = false;
                }
            }





            public class IOAddress
            {
                private bool isON;

                public IOAddress()
                {
                    this.isON = false;
                }

                public bool IsON
                {
                    get { return isON; }
                    set
                    {
                        isON = value;
                    }
                }
            }
        }

        #endregion Internal Class


        #region Dispatcher Timer

        #region For IO Monitor

        // Make DispatcherTimer
        void MakeDispatcherTimer(ref DispatcherTimer tmr)
        {
            // The timer is created and Tick attached only on the first call; a later call with the
            // same field just restarts it. It raises Tick on this window's dispatcher, so the
            // handler may touch controls directly.
            if (tmr == null)
            {
                tmr = new DispatcherTimer(
                    DispatcherPriority.Normal, // DispatcherTimerItemの優先度
                    this.Dispatcher            // UIスレッドでのDispatcher
                           );

                // 処理間隔
                tmr.Interval = TimeSpan.FromSeconds(0.3);  // DispatcherTimerItem

                // 実行する処理
                tmr.Tick += DispatcherTimer_Tick;
            }

            //Timerを開始
            tmr.Start();
        }

        // Operation is performed while not returning response
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {

            // Display IO Monitor
            // (locked, so a frame half written by the socket thread is not shown)
            lock (this.ioMonitor_)
                DisplayIOMonitor(this.baseIOButtonContainer_.GetNowChekedBaseId);


            //switch - case
            switch (Window_IOMonitor.UDPState_.state_)
            {

                // The end attempt failed through a timeout or a bad CRC. End is re-enabled and the
                // state returns to monitoring, where frames are parsed again.
                case Window_IOMonitor.UDPState_.State.FAILED_ENDMONITOR:
                    FailedEndIOMonitor();
                    Window_IOMonitor.UDPState_.state_ = Window_IOMonitor.UDPState_.State.IN_MONITOR;
                    break;


                // Either the end reply was good or a child ended. The socket is closed and the
                // buttons reset, and in CLOSE incoming frames are no longer parsed.
                case Window_IOMonitor.UDPState_.State.SUCCEEDED_ENDMONITOR:
                    SucceededEndIOMonitor();
                    Window_IOMonitor.UDPState_.state_ = Window_IOMonitor.UDPState_.State.CLOSE;
                    break;

                // Nothing to do on these states; incoming frames are handled in ReceiveCallback.
                case Window_IOMonitor.UDPState_.State.CLOSE:
                case Window_IOMonitor.UDPState_.State.IN_MONITOR:
                case Window_IOMonitor.UDPState_.State.IN_ENDMONITOR:
                    break;

                default:
                    break;
            }


        }


        #endregion For IO Monitor





        // End IO Monitor Mode `by parent`
        #region  For End IO Monitor

        private void FailedEndIOMonitor()
        {

            // Only End is re-enabled. The socket stays open, and a receive is still pending on it.
            Console.WriteLine("Call FailedEndIOMonitor()");

            this.Button_EndIOMonitor.IsEnabled = true;

        }


        private void SucceededEndIOMonitor()
        {


            // Runs on the UI thread from the timer tick, so the two-second sleep below freezes the
            // window for that long.
            Console.WriteLine("Call SucceededEndIOMonitor().");

            // Dispose udpClient_
            // Because of reestablish in StartIOMonitor
            if (udpClient_ != null)
            {
                // Nulling the field after Close lets the next OpenUDPSocket bind a new client.
                udpClient_.Close();
                udpClient_ = null;
            }


            // Should wait 
            System.Threading.Thread.Sleep(2000);

           // Inverse of StartIOMonitor


            // I/Oモニタ開始ボタンをEnableにする
            this.Button_StartIOMonitor.IsEnabled = true;

            // IDモニタボタンをEnableにする
            this.Button_IDMonitor.IsEnabled = true;

            // ConfigボタンをEnableにする。
            this.Button_Config.IsEnabled = true;


            // 強制出力ボタンをDisableにする
            this.Button_ControlForceOut.IsEnabled = false;


            // 強制出力可能状態を非強制出力状態にする
            forceOutButtonContainer_.IsForcedOutputtable = false;

            // 強制出力ボタンを強制出力不可能状態の表示に戻す。
            this.Button_ControlForceOut.Background = new SolidColorBrush(Colors.WhiteSmoke);
            this.Button_ControlForceOut.Content = "強制出力開始";
        }


        // Called when didn't recieve response from debug unit.
        private void MakeTimeoutEndIOMonitorResponseTimer(ref DispatcherTimer tmr)
        {
            // Built once. Later calls restart the same timer, so each end attempt gets a full
            // eight seconds from this call.
            if (tmr == null)
            {
                tmr = new DispatcherTimer(
                    DispatcherPriority.Normal, // DispatcherTimerItemの優先度
                    this.Dispatcher            // UIスレッドでのDispatcher
                           );

                // Intarval of Execute
                tmr.Interval = TimeSpan.FromSeconds(8);  // DispatcherTimerItem

                // Operation content
                tmr.Tick += TimeoutEndIOMonitorResponseTimer_Tick;
            }

            // Start Timer
            tmr.Start();
        }

        private void TimeoutEndIOMonitorResponseTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer inside its own tick, before the message box, makes the timeout
            // fire only once per end attempt. A late reply after this point is ignored because
            // the state is no longer IN_ENDMONITOR.
            this.timeoutEndIOMonitorResponseTimer_.Stop();
            Window_IOMonitor.UDPState_.state_ = Window_IOMonitor.UDPState_.State.FAILED_ENDMONITOR;

            System.Windows.MessageBox.Show("『I/Oモニタ終了』の処理をタイムアウトで中断しました。\r\n原因として、デバッグユニットの無線圏外にいることが考えられます。\r\nデバッグユニットの接続を確認して、再度『I/Oモニタ終了』を試みてください。", "エラー（タイムアウト）");
        }

        #endregion For End IO Monitor

        #endregion Dispatcher Timer

        #region On Load



        /// <summary>
        /// Uses the two-argument overload, which relabels the 64 cells but leaves the range labels
        /// as the XAML sets them.
        /// </summary>
        void InitializeWindow()
        {
            // Base IO Buttonの初期押下状態は、Base=0
            ClickBaseIOButton(this.FindName("Button_BaseIO_0"), 0);
        }

        #endregion On Load

        #region Role Specific Operations

        // Child動作時に、実行不可能処理を行わないように、ボタンを見た目上や、処理上でも制限する。
        void LimitControlByRoleID(MachineInfo.RoleID roleId)
        {
            // Force-out and End stay disabled for both roles until a start succeeds, and a child
            // also loses the address and force-out grids. Other roles, such as capacity over,
            // match no case and keep those controls.
            switch (roleId)
            {
                case MachineInfo.RoleID.PARENT:
                    this.Button_ControlForceOut.IsEnabled = false;
                    this.Button_EndIOMonitor.IsEnabled = false;
                    break;

                case MachineInfo.RoleID.CHILD:
                    this.Grid_AddressSetting.IsEnabled = false;
                    this.Grid_ForceOutButton.IsEnabled = false;
                    this.Button_ControlForceOut.IsEnabled = false;
                    this.Button_EndIOMonitor.IsEnabled = false;
                    break;
            }

            // But parent or child, I/O Monitor window is already opened
            this.Button_IOMonitor.IsEnabled = false;
        }

        #endregion Role Specific Operations



        #region UDP Socket


        // Open UDP Socket
        // * "SocketError" was repeatedly occured at ReceiveCallback() when not having closed UdpClient
        void OpenUDPSocket()
        {
            // An existing client is reused, so one socket stays bound to port 10011. A client left
            // open by a failed start is still receiving, so only a new one starts a receive.
            if (udpClient_ == null)
            {

                // Binds port 10011 on every local interface. The constructor throws if another
                // socket already holds that port.
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, 10011
                    );

                udpClient_ = new UdpClient(ep);

                // Recieve NBytes
                udpClient_.BeginReceive(new AsyncCallback(ReceiveCallback), udpClient_);
            }
        }


        // Receive UDP
        void ReceiveCallback(System.IAsyncResult ar)
        {
            // Runs on a thread-pool thread. The client comes from AsyncState, so a callback
            // finishes the receive on the client that started it, even if udpClient_ has since
            // changed.
            UdpClient udpClient = (UdpClient)ar.AsyncState;

            // 受信したデータとリモートホストの情報を格納する変数
            System.Net.IPEndPoint remoteEP = null;
            byte[] rcvBytes;

            // 非同期受信を終了する
            try
            {
                // remoteEP is filled with the sender's address but is not used after this.
                rcvBytes = udpClient.EndReceive(ar, ref remoteEP);

            }
            catch (SocketException se)
            {
                Console.WriteLine("受信エラー({0}/{1})",
                    se.Message, se.ErrorCode);


                // Only code 10054 re-arms the receive. Any other socket error falls to the return
                // below without a new receive, so this client receives nothing more.
                switch (se.ErrorCode)
                {
                    // 送信先IPアドレスをもつリモートホストは存在しているが、アプリケーションが起動されていない状態であった。
                    case 10054:
                        Console.WriteLine("ErrorTrap: 10054");
                        udpClient.BeginReceive(new System.AsyncCallback(ReceiveCallback), udpClient);
                        return;


                    default:

                        break;
                }

                return;
            }
            catch (ObjectDisposedException)
            {
                Console.WriteLine("UDP Socketはすでに閉じられています。");
                return;
            }

            // Frames are sorted by the state at the moment they arrive. In CLOSE and in the two
            // end-result states they are dropped, but reception continues.
            switch (Window_IOMonitor.UDPState_.state_)
            {

                // When I/O Monitor has been in progress
                case Window_IOMonitor.UDPState_.State.IN_MONITOR:

                    // Monitor frames are recognised by bytes 3 and 4, and the length test keeps
                    // index 4 in range. Frames with other markers are dropped.
                    if (rcvBytes.Length > 4 && rcvBytes[3] == 0x32 && rcvBytes[4] == 0x33)
                    {
                        ReceiveIOMonitorData(ref rcvBytes);
                    }

                    break;


                // IF getting response of EndIOMonitor
                case Window_IOMonitor.UDPState_.State.IN_ENDMONITOR:


                    // A frame with the end-monitor marker is the reply to the end command. After a
                    // successful end the method returns without calling BeginReceive again, so
                    // reception stops once the reply arrives; the socket is closed and the next
                    // OpenUDPSocket opens a new one. A reply whose CRC failed returns to
                    // monitoring, so reception goes on.
                    if (rcvBytes.Length > 4 && rcvBytes[3] == 0x32 && rcvBytes[4] == 0x34)
                    {
                        // Stop timout's response timer
                        this.timeoutEndIOMonitorResponseTimer_.Stop();

                        // Check response of EndIOMonitor
                        ReceiveEndIOMonitorResponse(ref rcvBytes);

                        if (Window_IOMonitor.UDPState_.state_ == Window_IOMonitor.UDPState_.State.SUCCEEDED_ENDMONITOR)
                            return;
                    }
                    // A bad-CRC end reply, or any other frame during the end, falls through to the
                    // new receive below.
                    break;


                default:

                    break;

            }


            // Wait until receiving UDP socket
            udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpClient);

        }


        // Parse response of EndIOMonitor
        void ReceiveEndIOMonitorResponse(ref byte[] rcvBytes)
        {
            // Runs on the socket thread. The CRC is taken over every byte after the first, and
            // zero counts as a match. A mismatch sets FAILED, so the next tick re-enables End; a
            // match sets SUCCEEDED.
            Console.WriteLine("I/Oモニタ終了コマンドのレスポンスを受信しました。");

            // Copy Bytes
            byte[] tmpBytes = new byte[rcvBytes.Length - 1];

            // Copies from byte 1 to the end and leaves out byte 0. Example: a 20-byte frame gives
            // a 19-byte array.
            Array.Copy(rcvBytes, 1, tmpBytes, 0, rcvBytes.Length - 1);

            // CRC
            if (CRC16_CCITT_kermit.CRCBytes(tmpBytes) != 0)
            {
                System.Windows.MessageBox.Show("レスポンスのCRCの照合に失敗しました。\r\n再度『I/Oモニタ終了』を試みてください。", "CRC照合エラー");

                Console.WriteLine("CRC ERROR: ReceiveEndIOMonitorResponse()");

                Window_IOMonitor.UDPState_.state_ = Window_IOMonitor.UDPState_.State.FAILED_ENDMONITOR;
                return;
            }

            Console.WriteLine("I/Oモニタ終了コマンドのレスポンスのCRC照合に成功しました。");

            Window_IOMonitor.UDPState_.state_ = Window_IOMonitor.UDPState_.State.SUCCEEDED_ENDMONITOR;
        }


        // Parse RecieveBytes: input rcvBytes; output IOMonitor
        void ReceiveIOMonitorData(ref byte[] rcvBytes)
        {
            // Copy Bytes
            byte[] tmpBytes = new byte[rcvBytes.Length - 1];

            Array.Copy(rcvBytes, 1, tmpBytes, 0, rcvBytes.Length - 1);

            // CRC
            if (CRC16_CCITT_kermit.CRCBytes(tmpBytes) != 0)
            {
                // A frame with a bad CRC leaves the previous table, and so the display, unchanged.
                Console.WriteLine("CRC ERROR: ReceiveIOMonitorData()");
                return; // it's useless if CRC failed.
            }


            // Locked, so the UI timer never reads the points between the refresh and the update
            lock (this.ioMonitor_)
            {
                // 事前に貼りつきを防ぐ
                this.ioMonitor_.RefreshAddress();


                // IO Monitor Data: rcvBytes[11] ~ rcvBytes[rcvBytes.Length - 3]
                for (var i = 11; i < rcvBytes.Length - 2 && (i - 11) * 8 < this.ioMonitor_.address_.Length; i++)
                {
                    // Only nonzero bytes are decoded, because RefreshAddress has already set every
                    // point OFF. The loop reads bytes 11 up to Length-3, capped at 64 bytes (512
                    // points), so the last two bytes never become points. Example: a 17-byte frame
                    // reads bytes 11 to 14, which are points 0 to 31.
                    if (rcvBytes[i] != 0)
                    {
                        UpdateIOMonitor(rcvBytes[i], i);
                    }
                }
            }
        }


        // Display IO Monitor
        void DisplayIOMonitor(int baseId)
        {
            // display Grid_IOState(0~7)
            for (var i = 0; i < 64; i++)
            {
                // Cells Border_IOState0 to 63 show points baseId to baseId+63. Example: with base
                // 128, cell 5 shows point 133.
                Border border = (Border)this.FindName("Border_IOState" + i);

                // On状態であれば、Colors.LightGreen
                if (ioMonitor_.address_[baseId + i].IsON == true)
                {
                    border.Background = new SolidColorBrush(Colors.LightGreen);
                }
                // Off状態であれば、元に戻す
                else
                {
                    border.Background = new SolidColorBrush(Colors.White);
                }

            }


            // Calc Hex
            int textId = 0;
            // Each hex word packs 16 points, with point baseId+i+j in bit j. Example: base 64 with
            // points 64 and 67 ON gives 1 + 8 = 9, shown as "0x0009" in TextBlock_IOBitHex0.
            for (var i = 0; i < 64; i += 16)
            {
                int sum = 0;

                for (var j = 0; j < 16; j++)
                {
                    if (this.ioMonitor_.address_[baseId + j + i].IsON == true)
                    {
                        sum += (int)Math.Pow(2, j);
                    }
                }

                var textHex = (TextBlock)this.FindName("TextBlock_IOBitHex" + textId);
                textHex.Text = "0x" + sum.ToString("X4");
                textId++;
            }
        }


        // Update Monitor. IO Monitorでは、"ON状態"のデータのみ送信される。
        void UpdateIOMonitor(byte val, int d)
        {
            var byteVal = new byte[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };

            // Frame byte d holds points (d-11)*8 to (d-11)*8+7, with bit 0 the lowest point.
            // Example: d = 12 with val 0x05 sets points 8 and 10 ON. This method only sets points;
            // RefreshAddress clears them.
            int offset = d - 11;
            for (var i = 0; i < 8; i++)
            {
                if ((val & byteVal[i]) != 0)
                {
                    this.ioMonitor_.address_[(offset) * 8 + i].IsON = true;
                }
            }
        }



        /*
         * As simple as possible process
         * */
        void UDPTxData(string txData)
        {


            // Encodes with ASCII, so characters outside ASCII become '?'. The target is port 10020
            // at debugUnitIPv4_, which StartIOMonitorOrFalse fills from the default gateway.
            var sendBytes = Encoding.ASCII.GetBytes(txData);

            if(udpClient_ == null)
            {
                udpClient_ = new UdpClient();
            }

            udpClient_.BeginSend(sendBytes, sendBytes.Length, debugUnitIPv4_, 10020, new System.AsyncCallback(SendCallback), udpClient_);

        }



        // Send Bytes
        // Recive Response by ReceiveCallback
        void UDPTxData(byte[] sendBytes)
        {

            // With no client, an unbound one is created and kept in udpClient_. In the start path
            // OpenUDPSocket runs first, so sends go out from the same socket bound to port 10011.
            if (udpClient_ == null)
            {
                udpClient_ = new UdpClient();
            }

            udpClient_.BeginSend(sendBytes, sendBytes.Length, debugUnitIPv4_, 10020, new System.AsyncCallback(SendCallback), udpClient_);
        }




        /* 
         * UDP Send Callback
         * */
        void SendCallback(IAsyncResult ar)
        {
            //コールバックを受けたので、ソケットを復元する
            UdpClient udpClient = (UdpClient)ar.AsyncState;

            // Send errors are only logged and the state is not touched, so an end attempt whose
            // command fails to send ends through the eight-second timeout.
            try
            {
                // End Send
                udpClient.EndSend(ar);
            }
            catch (SocketException se)
            {
                Console.WriteLine("送信エラー({0}/{1})",
                    se.Message, se.ErrorCode);
            }
            catch (System.ObjectDisposedException )
            {
                Console.WriteLine("Socketは閉じられています。");
            }
        }
        #endregion  UDP Socket


        #region Event Handlers



        #region Enable - Disable button

        private void button1_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion Enable - Disable button

        #region For Address Setting

        // 32進数ビットを押下したときの処理
        private void Button_Address32_Click(object sender, RoutedEventArgs e)
        {
            // Each address button passes its weight, which is also its key in address_.
            ClickButtonAddress(sender, e, 32);
        }

        // 64進数ビットを押下したときの処理
        private void Button_Address64_Click(object sender, RoutedEventArgs e)
        {
            ClickButtonAddress(sender, e, 64);
        }

        // 128進数ビットを押下したときの処理
        private void Button_Address128_Click(object sender, RoutedEventArgs e)
        {
            ClickButtonAddress(sender, e, 128);
        }

        // 256進数ビットを押下したときの処理
        private void Button_Address256_Click(object sender, RoutedEventArgs e)
        {
            ClickButtonAddress(sender, e, 256);
        }


        // ベースアドレス設定ボタンを押下したときの処理
        void ClickButtonAddress(object sender, RoutedEventArgs e, int num)
        {

            // 強制出力解除コマンドをUDP送信する
            if (Window_IOMonitor.UDPState_.state_ != Window_IOMonitor.UDPState_.State.CLOSE)
            {
                // Outside CLOSE, the unit is told to release forced outputs. ForceOutAllClear at
                // the end clears the buttons, so the unit and the buttons are reset together
                // whenever the base changes.
                UDPTxData(SendCommand.ReleaseForceOutData());
            }

            // Manage both display of Button and data of last updated 
            var button = (Button)sender;

            // 何も操作していない場合は、Default: 0
            if (this.forceOutButtonContainer_.addressSetting_.address_[num].IsChecked == true)
            {
                // The stored flag, not the button colour, decides the direction, which keeps the
                // base address and the colour in step.
                this.forceOutButtonContainer_.addressSetting_.UpdateBaseAddress(num, false);

                button.Background = new SolidColorBrush(Colors.WhiteSmoke);
            }
            else
            {
                this.forceOutButtonContainer_.addressSetting_.UpdateBaseAddress(num, true);

                button.Background = new SolidColorBrush(Colors.LightGreen);
            }

            // Beforehand Show "BaseAddress"
            UpdateGroupBoxBaseAddress();

            // Force bits chosen for one base address are never carried over to another.
            ForceOutAllClear();

        }


        // ベースアドレスの表記を更新する
        // * GroupBox_BaseAddressとForceOutButtonContainer_に同じ情報を保持している理由は、
        //   GroupBox_BaseAddressは表示用であり、ForceOutButtonContainer_は強制出力ボタンを押下したときに直近で送る際に使用する。
        void UpdateGroupBoxBaseAddress()
        {
            // Example: with 32 and 64 checked, the header reads 先頭アドレス（=96）.
            this.GroupBox_BaseAddress.Header = "先頭アドレス（=" + forceOutButtonContainer_.addressSetting_.GetBaseAddress + "）";
        }
        #endregion For Address Setting

        #region For IO Monitor

        #region Base IO Buttons
        // ベースI/Oボタンの押下時の処理
        private void Button_BaseIO_0_Click(object sender, RoutedEventArgs e)
        {
            // Each base button passes its first point. The other buttons are looked up by the name
            // Button_BaseIO_<n>, so the XAML names must match these numbers.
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






        void ClickBaseIOButton(object sender, RoutedEventArgs e, int baseId)
        {
            // Clicking the base that is already checked returns at once and redraws nothing.
            var button = (Button)sender;

            if (this.baseIOButtonContainer_.baseIOButton_[baseId].IsChecked)
            {
                return;   // If checked, do no operation
            }



            // This key list must match the container's keys. A baseId outside it has already
            // thrown at the dictionary lookup above.
            int[] keys = { 0, 64, 128, 192, 256, 320, 384, 448 };       // id: 0 ~ 511
            for (var i = 0; i < keys.Length; i++)
            {
                if (keys[i] == baseId)
                {
                    // Update Container
                    this.baseIOButtonContainer_.baseIOButton_[baseId].IsChecked = true;


                    // Update UI
                    button.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    // Update Container
                    this.baseIOButtonContainer_.baseIOButton_[keys[i]].IsChecked = false;


                    // Update UI
                    var otherButton = (Button)this.FindName("Button_BaseIO_" + keys[i]);
                    otherButton.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }


            // 64 Text表示の更新
            for (var i = 0; i < 64; i++)
            {
                var tb = (TextBlock)this.FindName("TextBlock_IOState" + i);
                // Example: base 128 labels the cells 128 to 191.
                tb.Text = (baseId + i).ToString();

            }


            // 16-Line Setting
            // ex) (0, 16, 32, 48)
            TextBlock_IOBit0A.Text = baseId.ToString();
            // Range labels for the four hex words. Example: base 128 gives starts 128, 144, 160
            // and 176, and ends 143, 159, 175 and 191.
            TextBlock_IOBit1A.Text = (baseId + 16).ToString();
            TextBlock_IOBit2A.Text = (baseId + 16 + 16).ToString();
            TextBlock_IOBit3A.Text = (baseId + 16 + 16 + 16).ToString();

            // ex) (15, 31, 47, 63)
            TextBlock_IOBit0B.Text = (baseId + 15).ToString();
            TextBlock_IOBit1B.Text = (baseId + 16 + 15).ToString();
            TextBlock_IOBit2B.Text = (baseId + 16 + 16 + 15).ToString();
            TextBlock_IOBit3B.Text = (baseId + 16 + 16 + 16 + 15).ToString();

        }


        /// <summary>
        /// Same selection logic as the three-argument overload, but the range labels are left
        /// untouched. The load code calls it with a button found by name.
        /// </summary>
        void ClickBaseIOButton(object sender, int baseId)
        {
            var button = (Button)sender;

            if (this.baseIOButtonContainer_.baseIOButton_[baseId].IsChecked)
            {
                return;   // If checked, do no operation
            }

            int[] keys = { 0, 64, 128, 192, 256, 320, 384, 448 };       // id: 0 ~ 511
            for (var i = 0; i < keys.Length; i++)
            {
                if (keys[i] == baseId)
                {
                    // Update Container
                    this.baseIOButtonContainer_.baseIOButton_[baseId].IsChecked = true;


                    // Update UI
                    button.Background = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    // Update Container
                    this.baseIOButtonContainer_.baseIOButton_[keys[i]].IsChecked = false;


                    // Update UI
                    var otherButton = (Button)this.FindName("Button_BaseIO_" + keys[i]);
                    otherButton.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }


            // 64 Text表示の更新
            for (var i = 0; i < 64; i++)
            {
                var tb = (TextBlock)this.FindName("TextBlock_IOState" + i);
                tb.Text = (baseId + i).ToString();

            }
        }


        #endregion Base IO Buttons


        #region Force Out Buttons




        // 強制出力ボタン（Select側）を押下したときの命令
        private void Button_ForceOut0_Click(object sender, RoutedEventArgs e)
        {
            // Each force button passes its bit number, 0 to 31. ForceOutAllClear finds the buttons
            // by the name Button_ForceOut<n>.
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


        // 強制出力ONボタンを処理する
        // ボタンの見た目やContainerに対して、ON/OFFの情報を格納する
        void ClickForceOut(object sender, RoutedEventArgs e, int id)
        {
            // Toggles by the stored flag and passes the opposite value, which UpdateForceOutButton
            // needs for its byte arithmetic. Deep pink marks a selected output.
            var button = (Button)sender;
            // For manage data for display
            if (this.forceOutButtonContainer_.forceOutButton_[id].IsChecked == true)
            {
                this.forceOutButtonContainer_.UpdateForceOutButton(id, false);

                button.Background = new SolidColorBrush(Colors.WhiteSmoke);
            }
            else
            {
                this.forceOutButtonContainer_.UpdateForceOutButton(id, true);

                // Display by Color
                //　Pink: Ordered to be forced
                button.Background = new SolidColorBrush(Colors.DeepPink);

            }


            // 強制出力中であるかを判定する
            if (this.forceOutButtonContainer_.IsForcedOutputtable && udpClient_ != null)
            {
                // MakeForceBytes
                byte[] tmpBytes = new byte[4];
                // While force output is on, each change sends the full four-byte mask together
                // with the current base address. The mask is rebuilt from the button flags into a
                // fresh zeroed array.
                MakeForceData(ref tmpBytes);
                UDPTxData(SendCommand.ForceOutData(forceOutButtonContainer_.addressSetting_.GetBaseAddress, tmpBytes));
            }

        }


        /*
         * 強制出力ボタンの押下状態から4バイトのデータフレームを作る
         * */
        // [id] 0 ~ 31
        void MakeForceData(ref byte[] fData)
        {

            // 4バイト割り当てる
            for (var i = 0; i < fData.Length; i++)
            {

                // Byte i holds buttons 8i to 8i+7 at bit j-8i. The array must start zeroed because
                // bits are added, not OR-ed. Example: buttons 0, 3 and 9 give byte 0 = 0x09 and
                // byte 1 = 0x02.
                switch (i)
                {
                    case 0:
                        for (var j = 0; j < 8; j++)
                        {
                            if (this.forceOutButtonContainer_.forceOutButton_[j].IsChecked)
                            {
                                fData[i] += (byte)(Math.Pow(2, j));
                            }
                        }
                        break;


                    case 1:
                        for (var j = 8; j < 16; j++)
                        {
                            if (this.forceOutButtonContainer_.forceOutButton_[j].IsChecked)
                            {
                                fData[i] += (byte)(Math.Pow(2, j - 8));
                            }
                        }
                        break;


                    case 2:
                        for (var j = 16; j < 24; j++)
                        {
                            if (this.forceOutButtonContainer_.forceOutButton_[j].IsChecked)
                            {
                                fData[i] += (byte)(Math.Pow(2, j - 16));
                            }
                        }
                        break;


                    case 3:
                        for (var j = 24; j < 32; j++)
                        {
                            if (this.forceOutButtonContainer_.forceOutButton_[j].IsChecked)
                            {
                                fData[i] += (byte)(Math.Pow(2, j - 24));
                            }
                        }
                        break;

                    default:
                    break;

                }


            }
        }


        // 強制アドレスをすべてクリアする
        void ForceOutAllClear()
        {
            // 強制出力ボタンのコンテナから、強制出力
            for (var i = 0; i < 32; i++)
            {
                // Check if some button is pressed
                if (this.forceOutButtonContainer_.forceOutButton_[i].IsChecked)
                {

                    // Clear
                    this.forceOutButtonContainer_.UpdateForceOutButton(i, false);


                    // Button
                    var button = (Button)this.FindName("Button_ForceOut" + i);

                    // Only checked buttons are cleared, so each subtraction in
                    // UpdateForceOutButton matches a set bit. Afterwards all four mask bytes are
                    // zero.
                    button.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }
        }


        #endregion Force Out Buttons


        #endregion For IO Monitor


        #region For Footer Buttons



        /*
         * Start IO Monitor Button
         * */
        private void Button_StartIOMonitor_Click(object sender, RoutedEventArgs e)
        {
            // Prohibit re-click behavior
            Button_StartIOMonitor.IsEnabled = false;

            // Prohibit ChangeWindow Behavior
            Button_IDMonitor.IsEnabled = false;
            // These are disabled before any network work, and FailedStartIOMonitor re-enables them
            // on each failure path.
            Button_Config.IsEnabled = false;


            // Open UDP
            OpenUDPSocket();

            // Behave as `Child` or `Parent`
            if (StartIOMonitorOrFalse(MachineInfo.roleID) == false)
            {
                // The socket opened above stays open, and OpenUDPSocket reuses it on the next
                // click.
                return;
            }

            // I/Oモニタ開始時の表示
            SucceededStartIOMonitor(MachineInfo.roleID);
        }


        /// <summary>
        /// For a parent: resolve the gateway, send the end command by UDP and wait, then connect by
        /// TCP, send start, read up to 256 reply bytes, close, and check the CRC. A child or any
        /// other role returns true with no network traffic. Runs on the UI thread, so the sleep and
        /// the TCP exchange block the window.
        /// </summary>
        bool StartIOMonitorOrFalse(MachineInfo.RoleID roleId)
        {
            // 子の場合は、何も処理せず、すでに行われているI/Oモニタ動作のみを表示する。
            // 親の場合は、I/Oモニタ開始動作を行う。
            TcpClient tcpClient = null;
            NetworkStream ns = null;

            // Do I/O Monitor if `Parent` Role
            switch (roleId)
            {
                case MachineInfo.RoleID.PARENT:

                    // デバッグユニットのIPアドレスを取得する
                    debugUnitIPv4_ = Helper.GetDefaultGatewayIPAddress();


                    // EndIOMonitorの送信
                    UDPTxData(TorvaLin.SendCommand.EndIOMonitor());

                    // Blocks the UI thread for two seconds between the UDP end command and the TCP
                    // start.
                    System.Threading.Thread.Sleep(2000);

                    // TCPでデータのやり取りを行う
                    tcpClient = null;
                    ns = null;


                    if (debugUnitIPv4_ == "")
                    {
                        Console.WriteLine("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");

                        System.Windows.MessageBox.Show("デバッグユニットのIPアドレスを取得できませんでした。デバッグユニットに接続してください。");

                        FailedStartIOMonitor();
                        return false;
                    }



                    // デバッグユニットと接続を行う
                    if (Helper.ConnectToDebugUnitOrFalse(ref tcpClient, ref ns, debugUnitIPv4_) == false)
                    {
                        FailedStartIOMonitor();
                        return false;
                    }


                    // I/Oモニタ開始コマンドの送信
                    SendCommand.StartIOMonitor(ref ns);


                    // I/Oモニタ開始コマンドの受信
                    byte[] tmpBytes = new byte[256];
                    // The reply fills the fixed 256-byte buffer. The TCP connection is closed
                    // before the CRC check, so a CRC failure needs a fresh click.
                    Helper.ReceiveResponseInTCP(ref ns, ref tmpBytes);


                    // デバッグユニットと接続を終了する
                    Helper.CloseSocketInTCP(ref tcpClient, ref ns);

                    // CRC照合：失敗
                    if (Helper.IsCRCMatched(ref tmpBytes) == false)
                    {
                        System.Windows.MessageBox.Show("CRCの照合に失敗しました。\r\n再度『I/Oモニタ開始』を試みてください。", "CRC照合エラー");

                        FailedStartIOMonitor();
                        return false;

                    }

                    break;


                case MachineInfo.RoleID.CHILD:

                    break;

                default:
                    break;

            }

            return true;
        }


        // I/Oモニタを開始することに失敗したときの処理
        void FailedStartIOMonitor()
        {

            // Re-enables the buttons the start click disabled and leaves the state as it was.
            Console.WriteLine("Call FailedStartIOMonitor().");

            Button_StartIOMonitor.IsEnabled = true;

            Button_IDMonitor.IsEnabled = true;
            Button_Config.IsEnabled = true;
        }



        // I/Oモニタ開始時の表示
        void SucceededStartIOMonitor(MachineInfo.RoleID roleId)
        {

            // Only a parent gets the force-out control. Both roles then enter IN_MONITOR, and only
            // from then on does ReceiveCallback parse frames.
            switch (roleId)
            {
                case MachineInfo.RoleID.PARENT:


                    // Enable 強制出力ボタン
                    Button_ControlForceOut.IsEnabled = true;
                    break;

                case MachineInfo.RoleID.CHILD:

                    break;

                default:
                    break;
            }


            // I/Oモニタに移行する
            Window_IOMonitor.UDPState_.state_ = Window_IOMonitor.UDPState_.State.IN_MONITOR;


            // Prohibit re-click behavior
            Button_StartIOMonitor.IsEnabled = false;
            // End becomes usable only here, so an end cannot be sent before monitoring has
            // started.
            Button_EndIOMonitor.IsEnabled = true;

        }



        /*
         * Listening Socket
         * */
        void ListenMessage()
        {
            // Binds a separate UDP socket on port 8000 and starts one receive into a 1024-byte
            // buffer. ReceiveFromAsync requires RemoteEndPoint to be set, but its port does not
            // filter senders.
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, 8000);
            EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 10020);  // Uselss

            Socket recieveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            recieveSocket.Bind(localEP);

            SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            e.RemoteEndPoint = remoteEP;
            e.SetBuffer(0, 1024);


            e.Completed += new EventHandler<SocketAsyncEventArgs>(OnReceiveCompleted);
            recieveSocket.ReceiveFromAsync(e);
        }

        void OnReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Decodes the whole 1024-byte buffer, then calls ListenMessage, which creates and
            // binds a new socket on each call.
            String data = Encoding.UTF8.GetString(e.Buffer);
            Console.WriteLine("OnReceiveCompleted Data:{0}", data);

            this.ListenMessage();
        }

        #endregion For Footer Buttons


        #region For Top Buttons


        /* About this software */
        private void Button_AboutThisSoftware_Click(object sender, RoutedEventArgs e)
        {
            // Opens the about window without closing this one.
            Window_AboutThisSoftware windowAboutThisSoftware = new Window_AboutThisSoftware();
            windowAboutThisSoftware.Show();
        }


        /*
         * 強制出力ボタン
         * */
        private void Button_ControlForceOut_Click(object sender, RoutedEventArgs e)
        {
            // クリックしたことによる、強制出力可能状態と不可能状態の表示の切り替え
            if (forceOutButtonContainer_.IsForcedOutputtable == false)
            {
                // Turning force output on sends the current mask with the base address at once;
                // turning it off sends the release command. The button's colour and text show the
                // new state.
                this.forceOutButtonContainer_.IsForcedOutputtable = true;


                // MakeForceBytes
                byte[] tmpBytes = new byte[4];
                MakeForceData(ref tmpBytes);
                UDPTxData(SendCommand.ForceOutData(forceOutButtonContainer_.addressSetting_.GetBaseAddress, tmpBytes));



                Button_ControlForceOut.Background = new SolidColorBrush(Colors.LightGreen);
                Button_ControlForceOut.Content = "強制出力終了";
            }
            else
            {
                this.forceOutButtonContainer_.IsForcedOutputtable = false;


                // 強制出力解除コマンドをUDP送信する
                UDPTxData(SendCommand.ReleaseForceOutData());


                Button_ControlForceOut.Background = new SolidColorBrush(Colors.WhiteSmoke);
                Button_ControlForceOut.Content = "強制出力開始";
            }
        }

        #endregion For Top Buttons


        #region For End IO Monitor


        /*
         * 終了ボタン
         * * 終了コマンドを送信して、レスポンスを受け取りながら、終了する
         * * レスポンスをタイムアウト時間内に受け取ることができなければ、タイムアウトして終了
         * */
        private void Button_EndIOMonitor_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before anything is sent, so a second end cannot start while one is pending;
            // FailedEndIOMonitor enables it again.
            this.Button_EndIOMonitor.IsEnabled = false;


            ClickEndIOMonitorButton(MachineInfo.roleID);

        }

        void ClickEndIOMonitorButton(MachineInfo.RoleID roleId)
        {
            switch (roleId)
            {
                // The state is set to IN_ENDMONITOR and the timeout started before any send, so
                // ReceiveCallback already recognises a fast reply. The one-second sleep on the UI
                // thread spaces the release and end commands.
                case MachineInfo.RoleID.PARENT:

                    // 終了動作に移行する。Timerで、表示を細かく更新するループを開始する
                    Window_IOMonitor.UDPState_.state_ = Window_IOMonitor.UDPState_.State.IN_ENDMONITOR;

                    // response timer
                    MakeTimeoutEndIOMonitorResponseTimer(ref this.timeoutEndIOMonitorResponseTimer_);

                    // 強制出力解除コマンドをUDP送信する
                    UDPTxData(SendCommand.ReleaseForceOutData());

                    // Wait here: 1sec.
                    System.Threading.Thread.Sleep(1000);

                    // I/Oモニタ終了コマンドをUDP送信する
                    UDPTxData(SendCommand.EndIOMonitor());

                    break;

                // A child sends nothing. SUCCEEDED makes the next tick close its socket and reset
                // the buttons.
                case MachineInfo.RoleID.CHILD:

                    // 終了動作に移行する。
                    Window_IOMonitor.UDPState_.state_ = Window_IOMonitor.UDPState_.State.SUCCEEDED_ENDMONITOR;
                    break;

                default:
                    break;
            }
        }




        #endregion For End IO Monitor


        #region Belows is same as Window_IDMonitor.xaml.cs

        /*
         *Click `IDモニタ`Button: Never in progress
         * */
        private void Button_IDMonitor_Click(object sender, RoutedEventArgs e)
        {
            // Opens the ID monitor window, then closes this one.
            var windowIDMonitor = new Window_IDMonitor();

            // ウィンドウを開く
            windowIDMonitor.Show();

            // 自身のウィンドウは閉じる
            this.Close();
        }


        /*
         * Click `IOモニタ`Button: in progress
         * */
        private void Button_IOMonitor_Click(object sender, RoutedEventArgs e)
        {
            // I/O Monitor Window is already opened
            
        }


        private void Button_Config_Click(object sender, RoutedEventArgs e)
        {
            // Opens the config window, then closes this one.
            var windowConfig = new Window_Config();

            // ウィンドウを開く
            windowConfig.Show();

            // 自身のウィンドウは閉じる
            this.Close();
        }
        #endregion Belows is same as Window_IDMonitor.xaml.cs







        #endregion Event Handlers


    }
}
