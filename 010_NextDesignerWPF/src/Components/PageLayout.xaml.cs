/*
 * A content control that carries a page's title, subtitle and number as string dependency
 * properties, so they can be set or bound in XAML next to the page content. The CLR properties are
 * thin wrappers over GetValue and SetValue on the registered fields.
 */
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    public partial class PageLayout : ContentControl
    {
        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }
        public string PageSubTitle
        {
            get { return (string)GetValue(PageSubTitleProperty); }
            set { SetValue(PageSubTitleProperty, value); }
        }
        public string PageNumber
        {
            get { return (string)GetValue(PageNumberProperty); }
            set { SetValue(PageNumberProperty, value); }
        }

        /// <summary>
        /// All three register with an empty-string default, so an unset title, subtitle or number
        /// reads as empty rather than null.
        /// </summary>
        public static readonly DependencyProperty PageTitleProperty =
        DependencyProperty.Register(
            name: nameof(PageTitle),
            propertyType: typeof(string),
            ownerType: typeof(PageLayout),
            typeMetadata: new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty PageSubTitleProperty =
        DependencyProperty.Register(
            name: nameof(PageSubTitle),
            propertyType: typeof(string),
            ownerType: typeof(PageLayout),
            typeMetadata: new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty PageNumberProperty =
        DependencyProperty.Register(
            name: nameof(PageNumber),
            propertyType: typeof(string),
            ownerType: typeof(PageLayout),
            typeMetadata: new PropertyMetadata(string.Empty));

        /// <summary>
        /// Loads the control's XAML; the dependency properties are usable before and after this
        /// call.
        /// </summary>
        public PageLayout()
        {
            this.InitializeComponent();
        }
    }
}
