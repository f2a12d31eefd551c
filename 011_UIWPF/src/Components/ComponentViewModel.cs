/*
 * Gives components a common observable, validating base with one bound flag, IsVisable, whose
 * generated property raises change notification; Dispose and GetData do nothing here.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using UI_WPF.ViewModel;

namespace UI_WPF.Components;

public partial class ComponentViewModel : ObservableValidator, IDisposable
{
    [ObservableProperty]
    public bool _isVisable;

    #region CTOR

    #endregion CTOR

    #region radnom

    public void Dispose()
    {
    }
   
    public void GetData()
    {
    }
    #endregion
}
