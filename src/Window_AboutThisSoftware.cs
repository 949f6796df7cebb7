/*
 * Code-behind for the about window: it shows the executing assembly's version and opens the vendor
 * web page when the hyperlink is clicked.
 */
namespace TorvaLin
{
  using System;
  using System.Diagnostics;
  using System.Windows;
  using System.Windows.Controls;
  using System.ComponentModel;
  using System.Reflection;
  
  /// <summary>
  /// AboutThisSoftware.xaml の相互作用ロジック
  /// </summary>
  public partial class Window_AboutThisSoftware : Window
  {
    /*コンストラクタ*/
    public Window_AboutThisSoftware()
    {
      InitializeComponent();
    }

    /*ハイパーリンクをクリックした時の処理*/
    private void Hyperlink_TELNOVAN_Click(object sender, RoutedEventArgs e)
    {
      // Hands the address to the system shell, which opens it in the default handler.
      Process.Start("http://vendor.example");
    }

    /*ウィンドウが閉じる時に実行される処理*/
    private void Window_Closing(object sender, CancelEventArgs e)
    {

    }

    /*ウィンドウが読み込まれた時にアセンブリのバージョンを表示する*/
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      Assembly assembly = Assembly.GetExecutingAssembly();
      Version version = assembly.GetName().Version;
      string[] versionParts = version.ToString().Split(new char[]{'.'});
      TextBlock_Version.Text = "Ver." + versionParts[0] + "." + versionParts[1] + "." + versionParts[3];
    }
  }
}
