/*
 * Code-behind for a WPF window that, after loading its XAML, sets a fixed Member object as
 * DataContext so bindings in the markup resolve to its Id, Name and Address.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorvaLin
{
    /// <summary>
    /// Window_BindingTest.xaml の相互作用ロジック
    /// </summary>
    public partial class Window_BindingTest : Window
    {
        public Window_BindingTest()
        {
            InitializeComponent();

            Member m = new Member { Id = "100", Name = "tanaka", Address = "大阪" };

            this.DataContext = m;
        }
    }

    class Member
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
    }
}
