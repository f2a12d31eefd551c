/*
 * Code-behind for the parameter-based solution card, which loads its XAML layout. Once the card is
 * loaded, it fetches the DataContext property descriptor for the MaterialDesign Card type.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for SolutionViewerCardParameterBased.xaml
    /// </summary>
    public partial class SolutionViewerCardParameterBased : UserControl
    {
        public SolutionViewerCardParameterBased()
        {
            InitializeComponent();
            // Loaded fires each time the control enters a visual tree, so OnLoaded can run more
            // than once.
            Loaded += OnLoaded;
        }
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor desc = DependencyPropertyDescriptor.FromProperty(FrameworkElement.DataContextProperty, typeof(MaterialDesignThemes.Wpf.Card));
        }

        private void OpenSolution(object sender, EventArgs e)
        {
        }
    }
}
