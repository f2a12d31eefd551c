// Stands in for System.Resources.ResXResourceSet (WinForms, absent on net10.0): reads the string entries of a .resx file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.Resources
{
    public class ResXResourceSet : IDisposable
    {
        private readonly Dictionary<string, string> _strings;

        public ResXResourceSet(string fileName)
        {
            _strings = XDocument.Load(fileName).Root.Elements("data")
                .Where(data => data.Attribute("type") == null && data.Attribute("mimetype") == null)
                .ToDictionary(data => (string)data.Attribute("name"), data => (string)data.Element("value") ?? "");
        }

        /// <summary>Null when the file has no string entry of that name.</summary>
        public string GetString(string name) => _strings.TryGetValue(name, out var value) ? value : null;

        public void Dispose() { }
    }
}
