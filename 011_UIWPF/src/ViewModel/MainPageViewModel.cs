/*
 * Top-level view model that exposes the current page and the current modal from two containers for
 * binding. Initialize subscribes to the containers' change events. Each handler raises
 * PropertyChanged for the computed properties, since those read straight from the containers and
 * notify nothing on their own. Either container may be null; its properties then read as null and
 * nothing is subscribed.
 */
using Connector.DataModels;
using Microsoft.Extensions.Options;
using System.Diagnostics.CodeAnalysis;
using UI_WPF.Containers;
using UI_WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace UI_WPF.ViewModel;

public partial class MainPageViewModel : PageViewModelBase
{
	protected PageContainer? _pageRepository;
	protected ModalContainer? _modalRepository;
	
	[ObservableProperty]
	public string? _appVersion;

	public PageViewModelBase? CurrentPageViewModel => _pageRepository?.CurrentViewModel;
	public ViewModelBase? CurrentModalViewModel => _modalRepository?.CurrentViewModel;
	private bool ControlsEnabled { get; set; }
	public bool IsOpenDialog { get; set; }
	public bool? IsModalOpen => _modalRepository?.IsOpen;

	public MainPageViewModel(PageContainer? pageRepository, ModalContainer? modalRepository,
		NavigationModalService modalNav, IOptions<AppSettings> appSettings) : base(appSettings) {
        ControlsEnabled = true;
		// appSettings must not be null: the base constructor tolerates null, but this line reads
		// its Value.
		AppVersion = appSettings.Value.Version;

		_pageRepository = pageRepository;
		_modalRepository = modalRepository;
		Initialize();
	}
	
	public void Initialize() {
		if (_pageRepository is not null ) {
			_pageRepository.CurrentViewModelChanged += OnCurrentViewModelChanged;
			_pageRepository.CurrentViewModelAboutToChange += OnCurrentViewModeAboutToChanged;
		}

		if (_modalRepository is not null) {
			_modalRepository.CurrentViewModelChanged += OnCurrentModalViewModelChanged;
		}
	}
	
	private void OnCurrentModalViewModelChanged() {
		OnPropertyChanged(nameof(CurrentModalViewModel));
		OnPropertyChanged(nameof(IsModalOpen));
	}

	/// <summary>
	/// The same page notification is raised both before and after a page switch.
	/// </summary>
	private void OnCurrentViewModeAboutToChanged( object sender, ViewModelContainer<PageViewModelBase>.CurrentViewModelAboutToChangeArgs args) {
		OnPropertyChanged(nameof(CurrentPageViewModel));
	}
	private void OnCurrentViewModelChanged() {
		OnPropertyChanged(nameof(CurrentPageViewModel));
	}
}
