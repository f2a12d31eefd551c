using System;
using System.Collections.Generic;
using System.Linq;
using Connector.Enums;

namespace Connector.Factories
{
    /// <summary>
    /// Builds filter strings for file dialogs ("Description (*.a;*.b)|*.a;*.b|...").
    /// </summary>
    public static class FileFilterBuilder
    {
        private const string AllFiles = "All files (*.*)|*.*";
        private const string ElementFiles = "*.json;*.dxf;*.asc;*.bim";

        private static readonly Dictionary<FileType, string> Filters = new()
        {
            [FileType.InputModel] = "Input model (*.dxf;*.json;*.ndsolution)|*.dxf;*.json;*.ndsolution",
        };

        /// <summary>
        /// One entry per file type; a dialog that reads input also offers all files.
        /// </summary>
        public static string BuildFilterString(IEnumerable<FileType> types, bool inputDialog = false)
        {
            var filters = types.Select(type => Filters[type]).ToList();
            if (inputDialog)
                filters.Add(AllFiles);
            return string.Join("|", filters);
        }

        /// <summary>
        /// The files an element of the given type can be imported from.
        /// </summary>
        public static string BuildFilterString(Type elementType)
        {
            return $"{elementType.Name} ({ElementFiles})|{ElementFiles}|{AllFiles}";
        }
    }
}
