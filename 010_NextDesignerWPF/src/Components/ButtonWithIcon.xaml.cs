/*
 * A Button subclass with five dependency properties (icon geometry, label text, separate icon and
 * text visibility, and layout orientation) that styles and templates can bind to. Each CLR
 * property only wraps GetValue/SetValue on its registered field. Unset values fall back to the
 * metadata defaults: empty geometry, empty string, both parts visible, horizontal layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NextDesignerWPF.Components
{
    public partial class ButtonWithIcon : Button
    {
        /// <summary>
        /// The Geometry.Empty default makes an unset icon draw nothing instead of leaving a null
        /// geometry.
        /// </summary>
        public static readonly DependencyProperty PathDataProperty = DependencyProperty.Register(
            "PathData", typeof(Geometry), typeof(ButtonWithIcon), new PropertyMetadata(Geometry.Empty));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ButtonWithIcon), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Icon and text have their own visibility, so a button can show only the icon or only the
        /// text.
        /// </summary>
        public static readonly DependencyProperty IconVisibilityProperty = DependencyProperty.Register(
            "IconVisibility", typeof(Visibility), typeof(ButtonWithIcon), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty TextVisibilityProperty = DependencyProperty.Register(
            "TextVisibility", typeof(Visibility), typeof(ButtonWithIcon), new PropertyMetadata(Visibility.Visible));      

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(ButtonWithIcon), new PropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// XAML bindings and styles call SetValue directly and skip these accessors, so any logic
        /// added to a setter would not run for them.
        /// </summary>
        public Geometry PathData
        {
            get => (Geometry)GetValue(PathDataProperty);
            set => SetValue(PathDataProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Visibility IconVisibility
        {
            get => (Visibility)GetValue(IconVisibilityProperty);
            set => SetValue(IconVisibilityProperty, value);
        }

        public Visibility TextVisibility
        {
            get => (Visibility)GetValue(TextVisibilityProperty);
            set => SetValue(TextVisibilityProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }
}
