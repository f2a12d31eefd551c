/*
 * Exposes a titled set of key/value settings as an observable list of DictionaryItem entries for a
 * settings panel. The title starts hidden. A command re-raises change notification for the whole
 * list so that bound views read it again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Localization;
using NextDesignerWPF.Commands;
using NextDesignerWPF.ViewModel;
using UI_WPF.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NextDesignerWPF.Components
{
    [ObservableObject]
    public partial class SetingWindowUserControlViewModel : ISettingsPanel
    {
        [ObservableProperty]
        string? _title;
        [ObservableProperty]
        bool _isTitleVisable;
        public System.Windows.Input.ICommand ChangeDataCommand { get; set; }
        public ObservableCollection<DictionaryItem> DictionaryItems { get; set; }
        public SetingWindowUserControlViewModel(Dictionary<string, object> data, string title)
        {
            Title = title;
            IsTitleVisable = false;
            // Copies each pair into a DictionaryItem in the dictionary's enumeration order, so
            // adding or removing keys in data later does not change the collection.
            DictionaryItems = new ObservableCollection<DictionaryItem>(data.Select(x => new DictionaryItem(x.Key, x.Value)));
            // The can-execute predicate returns true, so the command is enabled whenever it is
            // bound.
            ChangeDataCommand = new RouteCommands(OnChangeDataCommand, parameter => true);
        }

        public SetingWindowUserControlViewModel()
        {
        }
        public void OnChangeDataCommand(object obj)
        {
            // ObservableCollection reports only adds, removes and replacements, so announcing the
            // property makes bindings re-read it after item contents change.
            OnPropertyChanged("DictionaryItems");
        }
    }
}
