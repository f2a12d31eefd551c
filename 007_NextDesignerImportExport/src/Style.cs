/*
 * Loads a CSS file and prepares the HTML placed before and after converted Markdown: the CSS is
 * inlined in a style element, and the content is wrapped in an article of class markdown-body.
 */
using System;
using System.IO;
using System.Text;

namespace NextDesignerImportExport
{
    public class Style
    {
        public string Content { get; }
        public string Head { get; }
        public string Tail { get; }

        public Style(string path)
        {
            // The last four characters must match exactly, so ".CSS" is rejected; a path shorter
            // than four characters is compared whole.
            if (path.Substring(Math.Max(0, path.Length - 4)) != ".css")
            {
                throw new ArgumentException("Path should end up with .css extension");
            }

            if (!File.Exists(path))
            {
                throw new FileLoadException("Cannot find the .css file for style, check the input path");
            }

            Content = File.ReadAllText(path);
            // Content has to be read first, because PrepareHead copies it into the head.
            Head = PrepareHead();
            Tail = PrepareTail();
        }

        private string PrepareHead()
        {
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\n");
            sb.Append("<html>\n");
            sb.Append("<head>\n");
            sb.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n");
            sb.Append("<style>\n");

            sb.Append(Content);

            sb.Append("</style>\n");
            sb.Append("<body>\n");
            sb.Append("<article class=\"markdown-body\">\n");
            return sb.ToString();
        }

        private string PrepareTail()
        {
            var sb = new StringBuilder();
            sb.Append("</article>\n");
            sb.Append("</body>\n");
            sb.Append("</html>");
            return sb.ToString();
        }
    }
}
