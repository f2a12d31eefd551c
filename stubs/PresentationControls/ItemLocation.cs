// Stands in for PresentationControls' ItemLocation: where a panel's child sits in the panel, announced to bindings on request.
using System.ComponentModel;
using System.Windows;

namespace PresentationControls
{
    public class ItemLocation : INotifyPropertyChanged
    {
        private readonly UIElement _panel;
        private readonly UIElement _element;

        public ItemLocation(UIElement panel, UIElement element)
        {
            _panel = panel;
            _element = element;
        }

        /// <summary>
        /// The child's top-left corner in the panel's coordinates, read on the panel's thread.
        /// </summary>
        public Point Location => _panel.Dispatcher.Invoke(() => _element.TranslatePoint(new Point(), _panel));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells bindings to read Location again; may be called from any thread.
        /// </summary>
        public void OnLocationPropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Location)));
        }
    }
}
