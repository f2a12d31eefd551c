/*
 * Loads this user control's XAML markup and adds no further behavior.
 */
using System.Windows.Controls;

namespace NextDesignerWPF.Views
{
    public partial class PageGenerate : UserControl
    {

        public PageGenerate()
        {
            InitializeComponent();
        }
    }
}
