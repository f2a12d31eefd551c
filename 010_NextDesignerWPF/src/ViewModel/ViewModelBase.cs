/*
 * A validating base view model that holds a name and an icon path and builds key strings from the
 * name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace NextDesignerWPF.ViewModel
{
    public partial class ViewModelBase : ObservableValidator, IDisposable
    {
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private string _iconPath;

        /// <summary>
        /// These read the field directly, and no change notification is raised for them when Name
        /// changes.
        /// </summary>
        public string SubTitleKey => $"{_name}_SubTitle";
        public string TitleKey => $"{_name}_Title";

        /// <summary>
        /// Gives the same text as TitleKey, for example "Home_Title" for the name "Home".
        /// </summary>
        public string Title => Name + "_Title";

        #region IDisposable Support

        public void Dispose()
        {

        }
        #endregion
    }
}
