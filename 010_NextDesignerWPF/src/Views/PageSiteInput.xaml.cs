using NextDesignerWPF.Components;
using NextDesignerWPF.Components.HelixWindow;
using System.Windows.Controls;

namespace NextDesignerWPF.Views
{
    /// <summary>
    /// The site and architecture input page: the element tree, the 3D viewport, the settings panel
    /// and the page commands of its PageViewportViewModelBase.
    /// </summary>
    public partial class PageSiteInput : UserControl
    {
        /// <summary>
        /// The page template builds the view this way; it shows its own Helix control bound to the
        /// page's viewport view model.
        /// </summary>
        public PageSiteInput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the shared Helix control instead, taking it from the page that held it before.
        /// </summary>
        public PageSiteInput(HelixUserControler viewport) : this()
        {
            ControlHost.SetControl(ViewportHost, viewport);
        }
    }
}
