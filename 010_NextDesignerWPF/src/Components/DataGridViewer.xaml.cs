/*
 * Code-behind for the DataGridViewer user control; the constructor only loads its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for DataGridViewer.xaml
    /// </summary>
    public partial class DataGridViewer : UserControl
    {
        public DataGridViewer()
        {
            InitializeComponent();
        }
    }
}
