using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NextDesignerMathematics.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// MVVM ViewModel for the ProprtiesPanel.
    /// Exposes grouped collections of DictionaryItem for General, Input and Output sections.
    /// </summary>
    [ObservableObject]
    public partial class ProprtiesPanelViewModel : UI_WPF.Interfaces.ISettingsPanel
    {
        /// <summary>
        /// All properties (no prefix) split into rows.
        /// </summary>
        public ObservableCollection<DictionaryItem> DictionaryItems { get; set; }

        /// <summary>
        /// Input properties (keys prefixed with "I: ") with the prefix removed.
        /// </summary>
        public ObservableCollection<DictionaryItem> InputItems { get; set; }

        /// <summary>
        /// Output proeprites (keys prefixed with "O: ") with the prefix removed.
        /// </summary>
        public ObservableCollection<DictionaryItem> OutputItems { get; set; }

        [ObservableProperty]
        public string _title;
        [ObservableProperty]
        public bool _isGeneralVisable = false;
        [ObservableProperty]
        public bool _isInputVisable = false;
        [ObservableProperty]
        public bool _isOutputVisable = false;

        /// <summary>
        /// Creates a ProprtiesPanelViewModel populated with the given dictionary.
        /// The dictionary is converted into DictionaryItems.
        /// </summary>
        /// <param name="dictionary">Dictionary of property names and values.</param>
        public ProprtiesPanelViewModel(Dictionary<string, object> dictionary)
        {
            // A null dictionary throws ArgumentNullException from Select.
            DictionaryItems = new ObservableCollection<DictionaryItem>(dictionary.Select(x => new DictionaryItem(x.Key, x.Value)));
        }

        public ProprtiesPanelViewModel(Dictionary<string, string> dictionary)
        {
            DictionaryItems = new ObservableCollection<DictionaryItem>(dictionary.Select(x => new DictionaryItem(x.Key, x.Value)));
        }

        public ProprtiesPanelViewModel(Dictionary<string, double> dictionary)
        {
            // Values are stored as strings produced by ToStringReport, not as raw doubles.
            DictionaryItems = new ObservableCollection<DictionaryItem>(dictionary.Select(x => new DictionaryItem(x.Key, x.Value.ToStringReport())));
        }

        /// <summary>
        /// Only this constructor fills InputItems and OutputItems and sets the visibility flags and
        /// Title; the others leave both collections null and all three flags false.
        /// </summary>
        public ProprtiesPanelViewModel(Dictionary<string, string> dictionary, string title)
        {
            Title = title;
            // A null dictionary leaves every collection null and every group hidden instead of
            // throwing.
            if (dictionary != null)
            {
                // Keys starting with "I: " or "O: " are excluded here, so each pair lands in
                // exactly one group.
                DictionaryItems = new ObservableCollection<DictionaryItem>(
                    dictionary
                        .Where(pair => !pair.Key.StartsWith("I: ") && !pair.Key.StartsWith("O: "))
                        .ToDictionary(pair => pair.Key, pair => pair.Value)
                        .Select(x => new DictionaryItem(x.Key, x.Value))
                    );
                IsGeneralVisable = DictionaryItems.Count != 0;

                // Replace removes every "I: " in the key, not just the leading one, so "I: aI: "
                // and "I: a" both become "a" and ToDictionary throws ArgumentException.
                InputItems = new ObservableCollection<DictionaryItem>(
                    dictionary
                        .Where(pair => pair.Key.StartsWith("I: "))
                        .ToDictionary(pair => pair.Key.Replace("I: ", ""), pair => pair.Value)
                        .Select(x => new DictionaryItem(x.Key, x.Value))
                    );
                // A group is shown only when it has at least one entry, so empty sections stay
                // hidden.
                IsInputVisable = InputItems.Count != 0;

                // Same rule as the input group: every "O: " is removed, and colliding stripped
                // keys make ToDictionary throw.
                OutputItems = new ObservableCollection<DictionaryItem>(
                    dictionary
                        .Where(pair => pair.Key.StartsWith("O: "))
                        .ToDictionary(pair => pair.Key.Replace("O: ", ""), pair => pair.Value)
                        .Select(x => new DictionaryItem(x.Key, x.Value))
                    );
                IsOutputVisable = OutputItems.Count != 0;
            }
        }
    }
}
