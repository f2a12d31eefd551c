/*
 * User control that only loads its XAML-defined layout through InitializeComponent, with no
 * further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace UI_WPF.Components
{
    /// <summary>
    /// Interaction logic for TimeRequirementComponent.xaml
    /// </summary>
    public partial class TimeRequirementComponent : UserControl
    {
        public TimeRequirementComponent()
        {
            InitializeComponent();
        }
    }
}
