/*
 * User control whose constructor only loads its XAML-defined content through InitializeComponent;
 * the code adds no behavior of its own.
 */
using Microsoft.Extensions.DependencyInjection;
using Connector.Services;
using NextDesignerElements;

namespace UI_WPF.Components
{
    /// <summary>
    /// Interaction logic for TimeRequirementsComponent.xaml
    /// </summary>
    public partial class TimeRequirementsComponent : System.Windows.Controls.UserControl
    {

        public TimeRequirementsComponent()
        {
            InitializeComponent();
        }

    }
}
