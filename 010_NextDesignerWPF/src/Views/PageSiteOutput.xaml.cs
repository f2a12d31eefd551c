/*
 * Tracks mouse gestures on a tree view to detect the start of a drag. A left-button press records
 * the pointer position. A later move with the left button held, or with the right button held
 * while no drag is running, calls StartDrag once the pointer has moved past the system minimum
 * drag distance on either axis.
 */
using NextDesignerWPF.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UI_WPF.ViewModel;

namespace NextDesignerWPF.Views
{
    /// <summary>
    /// Interaction logic for PageSiteOutput.xaml
    /// </summary>
    public partial class PageSiteOutput : UserControl
    {
        private Point _startPoint;

        private bool _IsDragging;
        public PageSiteOutput()
        {
            InitializeComponent();
        }

        private void TemplateTreeView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed ||
                (e.RightButton == MouseButtonState.Pressed && !_IsDragging))
            {
                Point mousePos = e.GetPosition(null);
                // Only a left press sets _startPoint, so a right-button move is measured from the
                // last left press, or from (0,0) if there was none.
                if (System.Math.Abs(mousePos.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    System.Math.Abs(mousePos.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDrag(e);
                }
            }
        }

        private void TemplateTreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void StartDrag(MouseEventArgs e)
        {
            _IsDragging = true;

            _IsDragging = false;
        }

        
    }
}
