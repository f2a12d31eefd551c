using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System;

namespace NextDesignerWPF
{
    public static class PdfPrinter
    {
        /// <summary>
        /// Renders the element as one image on an A4 page. The element must already be laid out: a
        /// zero ActualWidth or ActualHeight makes the ratios infinite.
        /// </summary>
        public static void PrintToPdf(ContentControl element, string filePath)
        {
            // Create a new PDF document
            PdfDocument document = new PdfDocument();
            PdfPage page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            var pageHeight = page.MediaBox.Y1;
            XGraphics gfx = XGraphics.FromPdfPage(page);

            int frameHeight = (int)page.Height.Point;
            int frameWidth = (int)page.Width.Point;

            // ratios between page and element size
            double widthRatio = frameWidth / element.ActualWidth;
            // Example: ratios 0.5 and 1.0 give scaleFactor 0.5, so the bitmap is twice the page
            // size each way.
            double heightRatio = frameHeight / element.ActualHeight;

            // Choose the smaller ratio to scale uniformly
            double scaleFactor = Math.Min(widthRatio, heightRatio);

            // Create RenderTargetBitmap at scaled size
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
                (int)(frameWidth / scaleFactor),
                (int)(frameHeight / scaleFactor),
                96d,
                96d,
                System.Windows.Media.PixelFormats.Pbgra32);

            // Render the element to the scaled bitmap
            renderBitmap.Render(element);

            // Save the bitmap to a memory stream
            using (MemoryStream ms = new MemoryStream())
            {
                // PNG bytes let PdfSharp read the bitmap back as an XImage, which is drawn
                // stretched over the full page.
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                encoder.Save(ms);

                // Create XImage from the memory stream
                XImage img = XImage.FromStream(ms);

                // Draw the image onto the PDF page
                gfx.DrawImage(img, 0, 0, (int)page.Width.Point, (int)page.Height.Point);
            }

            // Save the document
            document.Save(filePath);
            document.Close();
        }
    }
}
