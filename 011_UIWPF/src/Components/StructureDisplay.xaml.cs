/*
 * Shows and edits a list of flat types and shared parking settings as a WPF user control backed by
 * a view model. When the control loads, it wraps its FlatTypesExposed list in a
 * StructureDisplayViewModel, which builds one editable row per flat type except entries named
 * "OtherFlat". Row edits and visibility mode changes revalidate the rows, rebuild Value and raise
 * PropertyValueChanged. The control answers by clearing FlatTypesExposed in place and refilling it
 * from GetData. Changes to the parking fields raise the same event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NextDesignerElements.Enums;
using NextDesignerElements.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static UI_WPF.Components.StructureDisplayViewModel;
using UI_WPF.Validators;
using UI_WPF.Services;

namespace UI_WPF.Components
{
	/// <summary>
	/// Interaction logic for StructureDisplay.xaml
	/// </summary>
	public partial class StructureDisplay : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Set true in the constructor; LoadProperty builds the view model only while it is true.
		/// </summary>
		private bool initialization;
		/// <summary>
		/// Fixed modes: Min for the ratio view, Max for the table view. IsRatioEnabled in the view
		/// model is true only in Min.
		/// </summary>
		public UserMode RatioUserMode => UserMode.Min;
		public UserMode TableUserMode => UserMode.Max;
		public ComponentViewModel ComponentViewModel
		{
			get => (ComponentViewModel)GetValue(ComponentViewModelProperty);
			set => SetValue(ComponentViewModelProperty, value);
		}

		public List<FlatTypeViewModel> FlatTypesVms
		{
			get => (List<FlatTypeViewModel>)GetValue(FlatTypesVmsProperty);
			set => SetValue(FlatTypesVmsProperty, value);
		}
		public List<FlatTypeData> FlatTypesExposed
		{
			get => (List<FlatTypeData>)GetValue(FlatTypesProperty);
			set => SetValue(FlatTypesProperty, value);
		}
		public static readonly DependencyProperty ComponentViewModelProperty =
			 DependencyProperty.Register(nameof(ComponentViewModel), typeof(ComponentViewModel), typeof(StructureDisplay), new PropertyMetadata(new ComponentViewModel()));
		public static readonly DependencyProperty FlatTypesVmsProperty =
			 DependencyProperty.Register(nameof(FlatTypesVms), typeof(List<FlatTypeViewModel>), typeof(StructureDisplay), new FrameworkPropertyMetadata(new List<FlatTypeViewModel>()));
		/// <summary>
		/// FlatTypesExposed is both the view model's input and the list the control refills, so its
		/// contents change while the list object stays the same.
		/// </summary>
		public static readonly DependencyProperty FlatTypesProperty =
			 DependencyProperty.Register(nameof(FlatTypesExposed), typeof(List<FlatTypeData>), typeof(StructureDisplay), new FrameworkPropertyMetadata(new List<FlatTypeData>()));

		public StructureDisplay()
		{
			InitializeComponent();
			initialization = true;
			Loaded += LoadProperty;
		}
		private void LoadProperty(object sender, EventArgs e)
		{
			// The handler is attached to this control's own Loaded event, so sender is the control
			// itself.
			var control = sender as StructureDisplay;
			if (control.initialization)
			{
				// Built from whatever FlatTypesExposed holds when Loaded fires. The event handler
				// is wired before the view model is assigned to ComponentViewModel.
				var vm = new StructureDisplayViewModel(control.FlatTypesExposed);
				vm.PropertyValueChanged += OnPropertyValueChanged;
				control.ComponentViewModel = vm;
			}
		}
		private void OnPropertyValueChanged(object sender, EventArgs e)
		{
			if (this.ComponentViewModel != null)
			{
				// When rows exist, GetData returns a newly built list, so clearing this one first
				// does not empty the data being read back.
				FlatTypesExposed.Clear();
				foreach (var item in (ComponentViewModel as StructureDisplayViewModel)?.GetData())
				{
					FlatTypesExposed.Add(item);
				}
			}
		}
	}


	public partial class StructureDisplayViewModel : ComponentViewModel, IDisposable
	{
		public event EventHandler PropertyValueChanged;

		[ObservableProperty, FlatTypeCollectionValidation]
		public Extensions.TrulyObservableCollection<FlatTypeViewModel> _flatTypesVms;

		[ObservableProperty]
		private List<FlatTypeData> _value;

		[ObservableProperty]
		private int _parkignPlaces;

		[ObservableProperty]
		private double _parkingArea;

		[ObservableProperty]
		private double _parkingRatio;

		public bool IsRatioEnabled { get => IsRatioEnabledCheck(); }

		public StructureDisplayViewModel(List<FlatTypeData> flatTypes)
		{
			Value = flatTypes;

			VisibilityService.VisibilityChanged += OnVisibilityChanged;

			// Each row gets OnElementChanged as its callback, so any row edit runs the
			// revalidation path. Entries named "OtherFlat" get no row but stay in Value until it
			// is rebuilt from the rows.
			var flatsCollection = flatTypes.Select(x => new FlatTypeViewModel(x, OnElementChanged))
				.Where(x => x.Name != "OtherFlat")
				.Select(x => x).ToList();
			FlatTypesVms = new Extensions.TrulyObservableCollection<FlatTypeViewModel>(flatsCollection);
			FlatTypesVms.CollectionChanged += OnCollectionChanged;

			// This is a ratio-weighted sum. For example, ratios 0.6 and 0.4 with parking ratios
			// 1.0 and 1.5 give 0.6 + 0.6 = 1.2. When the result differs from the current value,
			// OnParkingRatioChanged writes it to every entry of Value, and its event has no
			// subscriber yet.
			ParkingRatio = flatTypes.Sum(x => x.ParkingRatio * x.Ratio);
			// Area and extra places come from the first entry only. An empty list makes First
			// throw.
			ParkingArea = flatTypes.First().AreaOfOneParkingPlace;
			ParkignPlaces = flatTypes.First().AdditionalPlaces;

		}

		private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{

		}


		[RelayCommand]
		public void OnLostFocus()
		{
		}

		private bool IsRatioEnabledCheck()
		{
			if (VisibilityService.CurrentVisiblityState == NextDesignerElements.Enums.UserMode.Min)
				return true;
			else
				return false;
		}

		private void OnVisibilityChanged(object sender, EventArgs e)
		{
			// A user mode switch is handled like a row edit: errors are recomputed and listeners
			// are told.
			OnElementChanged(this, e);
		}
		private void OnElementChanged(object sender, EventArgs e)
		{
			// Errors are cleared first, so ValidateAllProperties reports only problems in the
			// current rows.
			ClearErrors();

			var oldCollection = FlatTypesVms;
			var flatTypeCollection = new FlatTypeCollection<FlatTypeData>(FlatTypesVms.Select(x => x.ToFlatTypeData()));

			if (flatTypeCollection == null)
			{
				FlatTypesVms = new Extensions.TrulyObservableCollection<FlatTypeViewModel>(oldCollection);
			}
			else
			{
				Value = flatTypeCollection.GetData();
			}

			ValidateAllProperties();
			// Raised after Value is refreshed, so the control's handler reads current data through
			// GetData.
			PropertyValueChanged?.Invoke(this, EventArgs.Empty);
		}




		public void Dispose() =>
			ValidateAllProperties();

		/// <summary>
		/// Refreshes Value from the rows, so any "OtherFlat" entry held in Value is dropped, then
		/// applies the shared parking area and extra places. Each row keeps its own parking ratio.
		/// </summary>
		public List<FlatTypeData> GetData()
		{
			if (FlatTypesVms != null)
			{
				Value = FlatTypesVms.Select(x => x.ToFlatTypeData()).ToList();
				foreach (var item in Value)
				{
					item.AdditionalPlaces = ParkignPlaces;
					item.AreaOfOneParkingPlace = ParkingArea;
				}
			}
			return Value;
		}

		/// <summary>
		/// Shared parking settings overwrite the matching field on every entry of Value. The rows
		/// are not changed, so GetData applies the shared area and extra places again after
		/// rebuilding Value from the rows.
		/// </summary>
		partial void OnParkignPlacesChanged(int value)
		{
			foreach (var item in Value)
			{
				item.AdditionalPlaces = value;
			}
			PropertyValueChanged?.Invoke(this, EventArgs.Empty);
		}
		partial void OnParkingAreaChanged(double value)
		{
			foreach (var item in Value)
			{
				item.AreaOfOneParkingPlace = value;
			}
			PropertyValueChanged?.Invoke(this, EventArgs.Empty);
		}
		partial void OnParkingRatioChanged(double value)
		{
			// These writes reach only the entries Value holds now. The control's handler then
			// calls GetData, which rebuilds Value from the rows.
			foreach (var item in Value)
			{
				item.ParkingRatio = value;
			}
			PropertyValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
