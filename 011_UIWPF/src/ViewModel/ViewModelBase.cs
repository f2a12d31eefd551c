/*
 * Gives view models a notifying Name and IconPath, and title keys derived from Name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;

namespace UI_WPF.ViewModel;

public partial class ViewModelBase : ObservableValidator, IDisposable
{
	[ObservableProperty]
	private string? _name;
	[ObservableProperty]
	private string? _iconPath;

    /// <summary>
    /// Both key properties return null while Name is null; Title always formats, giving "_Title"
    /// for a null Name.
    /// </summary>
    public string? SubTitleKey => _name is null ? null : $"{_name}_SubTitle";
    public string? TitleKey => _name is null ? null : $"{_name}_Title";
	public string Title => $"{Name}_Title";
	
	public void Dispose() { }

	partial void OnIconPathChanged(string? value) { }
}
