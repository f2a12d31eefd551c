using Connector.DataModels;
using Microsoft.Extensions.Options;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace UI_WPF.ViewModel;

[Obfuscation(Exclude = true, ApplyToMembers = true)]
public partial class PageViewModelBase : ObservableValidator, IDisposable {
	[ObservablePropertyAttribute]
    private string? _title;
	[ObservablePropertyAttribute]
    private string? _description;
	[ObservablePropertyAttribute]
    private int _pageNumber;
    [ObservablePropertyAttribute]
    private string? _pageName;
    [ObservablePropertyAttribute]
    private string? _iconPath;
    [ObservablePropertyAttribute]
    private string? _activeProjectName;
    [ObservablePropertyAttribute]
    private bool? _loading;
    [ObservablePropertyAttribute]
    private bool _userModeSwitchVisable;
    
	/// <summary>
	/// Localization keys; with no page name these become "_Number" and "_Title".
	/// </summary>
	public string PageNumberKey => $"{_pageName}_Number";
	public string PageTitleKey => $"{_pageName}_Title";
	public string CanNavigateMessage = string.Empty;

	/// <summary>
	/// Default constructor but used by inerited classes
	/// </summary>
	public PageViewModelBase() { }
	
	/// <summary>
	/// This is the default and <see href="RIGHT"/> constructor way to do it from now on.
	/// </summary>
	/// <param name="appSettings"></param>
	public PageViewModelBase(IOptions<AppSettings> appSettings) {

		// Null settings leave IconPath unset instead of throwing.
		if (appSettings is not null) {
            IconPath = appSettings.Value.FullIconPath;
        }
    }

	/// <summary>
	/// Empty by default; derived pages override to release their resources.
	/// </summary>
	public virtual void Dispose() { }
}
