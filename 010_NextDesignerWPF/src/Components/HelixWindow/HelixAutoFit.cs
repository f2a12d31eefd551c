using HelixToolkit.Wpf;
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace NextDesignerWPF.Components.HelixWindow
{
    /// <summary>
    /// Attached Property für den 3D-Viewport.
    /// Bei Änderung wird auf die Bounds der enthaltenen Visuals gezoomt.
    /// </summary>
    public static class HelixAutoFit
    {
        private static readonly Type OwnerType = typeof(HelixAutoFit);
        /// <summary>
        /// The metadata default is a single collection instance shared by every viewport that has
        /// not set its own value. The callback runs only when the value changes, and changing it to
        /// any other value triggers a fit.
        /// </summary>
        public static readonly DependencyProperty BoundsProperty = DependencyProperty.RegisterAttached("Bounds", typeof(System.Collections.ObjectModel.ObservableCollection<Visual3D>), OwnerType, new PropertyMetadata(new System.Collections.ObjectModel.ObservableCollection<Visual3D>(), OnDataContextChanged));

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>The visuals whose change triggers a fit.</returns>
        public static System.Collections.ObjectModel.ObservableCollection<Visual3D> GetBounds(HelixViewport3D obj)
        {
            return (System.Collections.ObjectModel.ObservableCollection<Visual3D>)obj.GetValue(BoundsProperty);
        }

        /// <summary>
        /// Sets the bounds.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="value">The visuals whose change triggers a fit.</param>
        public static void SetBounds(HelixViewport3D obj, System.Collections.ObjectModel.ObservableCollection<Visual3D> value)
        {
            obj.SetValue(BoundsProperty, value);
        }

        /// <summary>
        /// Called when [data context changed].
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A target that is not a HelixViewport3D becomes null and causes a
            // NullReferenceException on the next line.
            var helixViewport3D = d as HelixViewport3D;
            // Zooming is skipped while there is no DataContext, because the children are
            // presumably not yet bound.
            if (helixViewport3D.DataContext == null)
            {
                return;
            }
            var rect3d = Visual3DHelper.FindBounds(helixViewport3D.Children);

            // A zero animation time means the camera jumps to the bounds immediately.
            helixViewport3D.ZoomExtents(rect3d, 0);
        }

    }
}
