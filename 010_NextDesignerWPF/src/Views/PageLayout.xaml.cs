/*
 * Lays out a view with a modal region and a main region that share one injected template selector.
 * It saves the whole rendered view as a PDF when the print button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using UI_WPF.Components;
using UI_WPF.Interfaces;

namespace NextDesignerWPF.Views
{
    public partial class PageLayout : ContentControl, IMainPage
    {
        public PageLayout(PageDataTempleSelector pageSelector)
        {
            InitializeComponent();

            // Both regions get the same selector instance, so modal and main content pick
            // templates by the same rules.
            if(MainModalContent != null)
            {
                MainModalContent.ContentTemplateSelector = pageSelector;
            }

            if (MainContent2 != null)
            {
                MainContent2.ContentTemplateSelector = pageSelector;
            }

            Loaded += OnLoaded;

            // The handler is attached once per construction, so each page instance prints only
            // itself.
            PrintButton.Click += OnClick;

        }

        /// <summary>
        /// Saves this whole view, header buttons included, as a one-page PDF on the desktop.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            // Passing the control itself lets PrintToPdf scale from its actual size to fill a
            // single A4 page.
            PdfPrinter.PrintToPdf(this, System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "NextDesigner.pdf"));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
