// Stands in for MaterialDesignThemes.Wpf's Card: content on a white, rounded panel with a light shadow.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]

namespace MaterialDesignThemes.Wpf
{
    public class Card : ContentControl
    {
        private static readonly ControlTemplate CardTemplate;

        static Card()
        {
            BackgroundProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(Brushes.White));
            var border = new FrameworkElementFactory(typeof(Border));
            // The corner radius of 4 and the drop shadow are fixed here, and the stub has no
            // UniformCornerRadius property to change them, unlike the library's Card.
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            var shadow = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.3 };
            shadow.Freeze();
            border.SetValue(UIElement.EffectProperty, shadow);
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            CardTemplate = new ControlTemplate(typeof(Card)) { VisualTree = border };
            CardTemplate.Seal();
        }

        public Card()
        {
            // A local value, so the plain ContentControl look from the theme does not replace it.
            Template = CardTemplate;
        }
    }
}
