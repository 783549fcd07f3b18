/*
 * Code-behind for a user control that only loads its XAML layout through InitializeComponent and
 * adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// SubMenuControl.xaml 的交互逻辑
    /// </summary>
    public partial class SubMenuControl : UserControl
    {
        public SubMenuControl()
        {
            InitializeComponent();
        }
    }
}
