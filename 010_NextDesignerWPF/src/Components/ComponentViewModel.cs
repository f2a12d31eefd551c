/*
 * Derives from ObservableValidator, so subclasses get change notification and data-annotation
 * validation. The source generator turns _isVisable into an observable property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel.DataAnnotations;

namespace NextDesignerWPF.Components
{
    public partial class ComponentViewModel : ObservableValidator, IDisposable
    {
        [ObservableProperty]
        public bool _isVisable;


        public void Dispose()
        {
            
        }

        public void GetData()
        {
           
        }
    }
}
