/*
 * Shows one of three panels (I/O monitor, ID monitor, settings) in a single window and keeps the
 * title and left menu in step with it. The constructor and the three menu handlers take the same
 * three steps: set the title, set which menu buttons are enabled, and make one panel visible while
 * collapsing the other two. Title and button state depend on GlobalVar.MachineInfo.roleID, which
 * is read fresh on each call, so a later change to the role shows up at the next switch.
 */
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace TorvaLin
{
  /// <summary>
  /// Window_MainMonitor.xaml の相互作用ロジック
  /// </summary>
  public partial class Window_MainMonitor : Window
  {

    #region コンストラクタ
    /// <summary>
    /// moniType picks the first panel. A value outside the three cases falls to default and changes
    /// nothing, so the title, buttons and panels stay as the XAML sets them.
    /// </summary>
    public Window_MainMonitor(MonitorType moniType)
    {
      InitializeComponent();

      switch (moniType)
      {
        case MonitorType.IOMonitor:
          //タイトルバーを更新
          UpdateTitle(MonitorType.IOMonitor, GlobalVar.MachineInfo.roleID);

          //左メニューのButtonを操作できないようにさせたり、させなくしたり
          UpdateClickableOfLeftSideMenu(MonitorType.IOMonitor, GlobalVar.MachineInfo.roleID);

          //I/Oモニタ監視クラスにしていするだけ
          Control_IOMonitorWindow.Visibility = Visibility.Visible;
          // Collapsing the other two panels leaves exactly one visible, and collapsed panels take
          // no layout space.
          Control_IDMonitorWindow.Visibility = Visibility.Collapsed;
          Control_ConfigWindow.Visibility = Visibility.Collapsed;
          break;

        case MonitorType.IDMonitor:
          //タイトルバーを更新
          UpdateTitle(MonitorType.IDMonitor, GlobalVar.MachineInfo.roleID);

          //左メニューのButtonを操作できないようにさせたり、させなくしたり
          UpdateClickableOfLeftSideMenu(MonitorType.IDMonitor, GlobalVar.MachineInfo.roleID);

          //IDモニタ監視クラスにしていするだけ
          Control_IOMonitorWindow.Visibility = Visibility.Collapsed;
          Control_IDMonitorWindow.Visibility = Visibility.Visible;
          Control_ConfigWindow.Visibility = Visibility.Collapsed;
          break;

        case MonitorType.Config:
          //タイトルバーを更新
          UpdateTitle(MonitorType.Config, GlobalVar.MachineInfo.roleID);

          //左メニューのButtonを操作できないようにさせたり、させなくしたり
          UpdateClickableOfLeftSideMenu(MonitorType.Config, GlobalVar.MachineInfo.roleID);

          //設定クラスにしていするだけ
          Control_IOMonitorWindow.Visibility = Visibility.Collapsed;
          Control_IDMonitorWindow.Visibility = Visibility.Collapsed;
          Control_ConfigWindow.Visibility = Visibility.Visible;
          break;

        default:
          break;
      }
    }
    #endregion

    #region イベント

    /// <summary>
    /// The role is read at click time, not kept from construction.
    /// </summary>
    private void Button_IOMonitor_Click(object sender, RoutedEventArgs e)
    {
      //タイトルバーを更新
      UpdateTitle(MonitorType.IOMonitor, GlobalVar.MachineInfo.roleID);

      //左メニューのButtonを操作できないようにさせたり、させなくしたり
      UpdateClickableOfLeftSideMenu(MonitorType.IOMonitor, GlobalVar.MachineInfo.roleID);

      //I/Oモニタ監視クラスにしていするだけ
      Control_IOMonitorWindow.Visibility = Visibility.Visible;
      Control_IDMonitorWindow.Visibility = Visibility.Collapsed;
      Control_ConfigWindow.Visibility = Visibility.Collapsed;
    }

    private void Button_IDMonitor_Click(object sender, RoutedEventArgs e)
    {
      //タイトルバーを更新
      UpdateTitle(MonitorType.IDMonitor, GlobalVar.MachineInfo.roleID);

      //左メニューのButtonを操作できないようにさせたり、させなくしたり
      UpdateClickableOfLeftSideMenu(MonitorType.IDMonitor, GlobalVar.MachineInfo.roleID);

      //IDモニタ監視クラスにしていするだけ
      Control_IOMonitorWindow.Visibility = Visibility.Collapsed;
      Control_IDMonitorWindow.Visibility = Visibility.Visible;
      Control_ConfigWindow.Visibility = Visibility.Collapsed;
    }

    private void Button_Config_Click(object sender, RoutedEventArgs e)
    {
      //タイトルバーを更新
      UpdateTitle(MonitorType.Config, GlobalVar.MachineInfo.roleID);

      //左メニューのButtonを操作できないようにさせたり、させなくしたり
      UpdateClickableOfLeftSideMenu(MonitorType.Config, GlobalVar.MachineInfo.roleID);

      //設定クラスにしていするだけ
      Control_IOMonitorWindow.Visibility = Visibility.Collapsed;
      Control_IDMonitorWindow.Visibility = Visibility.Collapsed;
      Control_ConfigWindow.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Show opens a modeless window, so each click opens another copy while this window stays
    /// usable.
    /// </summary>
    private void Button_AboutThisSoftware_Click(object sender, RoutedEventArgs e)
    {
      Window_AboutThisSoftware winAboutSoftware = new Window_AboutThisSoftware();
      winAboutSoftware.Show();
    }

    #endregion

    #region メソッド

    /// <summary>
    /// タイトルバーを更新する
    /// 親のとき、子のときはタイトルに役割の文字列を付け足す
    /// </summary>
    private void UpdateTitle(MonitorType moniType, GlobalVar.MachineInfo.RoleID roleId)
    {
      // roleName stays empty for CAPACITY_OVER, so that role gets no suffix.
      string roleName = "";
      if (roleId == GlobalVar.MachineInfo.RoleID.PARENT)
      {
        roleName = "（親）";
      }
      else if (roleId == GlobalVar.MachineInfo.RoleID.CHILD)
      {
        roleName = "（子）";
      }

      switch (moniType)
      {
        case MonitorType.IOMonitor:
          this.Title = "I/Oモニタする" + roleName;
          break;

        case MonitorType.IDMonitor:
          this.Title = "IDモニタする" + roleName;
          break;

        case MonitorType.Config:
          // This title is fixed and ignores the role.
          this.Title = "設定する（親のみが設定できます）";
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// 左メニューのButtonを操作できないようにさせたり、させなくしたり
    /// </summary>
    public void UpdateClickableOfLeftSideMenu(MonitorType moniType, GlobalVar.MachineInfo.RoleID roleId)
    {
      // The button for the panel now shown is disabled so it cannot be chosen again, and the other
      // two are enabled.
      switch (moniType)
      {
        case MonitorType.IOMonitor:
          this.Button_IOMonitor.IsEnabled = false;
          this.Button_IDMonitor.IsEnabled = true;
          this.Button_Config.IsEnabled = true;
          break;

        case MonitorType.IDMonitor:
          this.Button_IOMonitor.IsEnabled = true;
          this.Button_IDMonitor.IsEnabled = false;
          this.Button_Config.IsEnabled = true;
          break;

        case MonitorType.Config:
          this.Button_IOMonitor.IsEnabled = true;
          this.Button_IDMonitor.IsEnabled = true;
          this.Button_Config.IsEnabled = false;
          break;

        default:
          break;
      }

      //子なら設定ボタンは常に押せないようにする仕様
      if (roleId == GlobalVar.MachineInfo.RoleID.CHILD)
      {
        // This runs after the switch so it wins over it. Example: a CHILD on the I/O monitor first
        // gets Config enabled at 397, then disabled here.
        this.Button_Config.IsEnabled = false;
      }
    }

    /// <summary>
    /// すべてのボタンを押せないようにする
    /// </summary>
    public void DisableClickOfLeftSideMenu()
    {
      // All three buttons are disabled. A later UpdateClickableOfLeftSideMenu call enables them
      // again as its switch decides.
      this.Button_IOMonitor.IsEnabled = false;
      this.Button_IDMonitor.IsEnabled = false;
      this.Button_Config.IsEnabled = false;
    }

    #endregion
  }
}
