using NextDesignerWPF.Messengers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using UI_WPF.Interfaces;


namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for ExpandedMenuItem.xaml
    /// </summary>
    public partial class ExpandedMenuItem : UserControl
    {
        #region Dependency Properties
        public string MenuItemNumber
        {
            get { return (string)GetValue(MenuItemNumberProperty); }
            set { SetValue(MenuItemNumberProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MenuItemNumber.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MenuItemNumberProperty =
            DependencyProperty.Register("MenuItemNumber", typeof(string), typeof(UserControl), new PropertyMetadata(string.Empty));




        public string MenuItemDescription
        {
            get { return (string)GetValue(MenuItemDescriptionProperty); }
            set { SetValue(MenuItemDescriptionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MenuItemDescription.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MenuItemDescriptionProperty =
            DependencyProperty.Register("MenuItemDescription", typeof(string), typeof(UserControl), new PropertyMetadata(string.Empty));


        public string MenuItemName
        {
            get { return (string)GetValue(MenuItemNameProperty); }
            set { SetValue(MenuItemNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MenuItemName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MenuItemNameProperty =
            DependencyProperty.Register("MenuItemName", typeof(string), typeof(UserControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The property name differs from its backing field name; XAML bindings use the registered
        /// name "InExpanderExpanded".
        /// </summary>
        public bool InExpanderExpanded
        {
            get { return (bool)GetValue(ExpanderExpandedProperty); }
            set { SetValue(ExpanderExpandedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for InExpanderExpanded.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ExpanderExpandedProperty =
            DependencyProperty.Register("InExpanderExpanded", typeof(bool), typeof(UserControl));



        public ICommand ExpandedCommand
        {
            get { return (ICommand)GetValue(ExpandedCommandProperty); }
            set { SetValue(ExpandedCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ExpandedCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ExpandedCommandProperty =
            DependencyProperty.Register("ExpandedCommand", typeof(ICommand), typeof(UserControl));


        #endregion 

        public ExpandedMenuItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Expander in XAML is wired to this handler, which does nothing, so expanding has no
        /// side effect here.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
        }
    }
}
