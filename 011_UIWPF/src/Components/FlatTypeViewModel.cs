/*
 * Holds one flat type's values as validated, bindable properties. The constructor copies them out
 * of a FlatTypeData and then subscribes the owner's handler. Every later property change raises
 * ElementChanged through the OnPropertyChanged override. ToFlatTypeData builds a new FlatTypeData
 * from the current values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerElements.Parameters;
using NextDesignerMathematics.Data;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UI_WPF.Validators;

namespace UI_WPF.Components;

public partial class FlatTypeViewModel : ObservableValidator
{
	/// <summary>
	/// NotifyDataErrorInfo makes the generated setter validate each new value, here a name of 1 to
	/// 64 characters, and publish the errors to bindings.
	/// </summary>
	[ObservableProperty, NotifyDataErrorInfo, Required, StringLength(64, MinimumLength = 1)]
	public string _name;

	/// <summary>
	/// Ratio is a share from 0 to 1; FlatTypeCollectionValidationAttribute requires the ratios of a
	/// whole collection to add up to 1.
	/// </summary>
	[ObservableProperty, NotifyDataErrorInfo, Required, Range(0, 1)]
	public double _ratio;

	[ObservableProperty, NotifyDataErrorInfo, Required]
	public double _areasStart;

	[ObservableProperty, NotifyDataErrorInfo, Required]
	public double _areasEnd;

	[ObservableProperty]
	public WrappedInterval1D _oneSideWidths;

	[ObservableProperty]
	public WrappedInterval1D _twoSidesWidths;

	[ObservableProperty]
	public double _parkingRatio;

	[ObservableProperty]
	private int _additionalParkingSpaces;

	[ObservableProperty]
	private double _parkingSpaceArea;
	public event EventHandler ElementChanged;


	public FlatTypeViewModel(FlatTypeData flatDataType, EventHandler onElementChanged)
	{
		Name = flatDataType.Name;
		Ratio = flatDataType.Ratio;
		AreasEnd = flatDataType.Areas.End;
		AreasStart = flatDataType.Areas.Start;
		OneSideWidths = new WrappedInterval1D(flatDataType.OneSideWidths.Start, flatDataType.OneSideWidths.End);
		TwoSidesWidths = new WrappedInterval1D(flatDataType.TwoSidesWidths.Start, flatDataType.TwoSidesWidths.End);
		ParkingRatio = flatDataType.ParkingRatio;
		AdditionalParkingSpaces = flatDataType.AdditionalPlaces;
		ParkingSpaceArea = flatDataType.AreaOfOneParkingPlace;

		// Subscribed after all the assignments above, so loading the initial values never calls
		// the owner's handler.
		ElementChanged += onElementChanged;
	}

	/// <summary>
	/// Extends the toolkit notification, so every property change here, including validation
	/// state, also raises ElementChanged to the owning list.
	/// </summary>
	protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(AreasEnd)) { var testIntervalEnd = new Interval1D(AreasStart, AreasEnd); }

		base.OnPropertyChanged(e);
		// The sender is this view model and the event args are null.
		ElementChanged?.Invoke(this, null);
	}

	public void OnAreasStartPropertyChanged(double value) => throw new ArgumentException("test throw  from validator");



	public void TestThrow()
	{
		throw new ArgumentException("test throw  from validator");
	}

	public FlatTypeData ToFlatTypeData()
	{
		// Parking place area and additional places are set through the object initializer, after
		// the six-argument constructor call.
		return new FlatTypeData(Name, Ratio, new Interval1D(AreasStart, AreasEnd), new Interval1D(OneSideWidths.Start, OneSideWidths.End), new Interval1D(TwoSidesWidths.Start, TwoSidesWidths.End), ParkingRatio)
		{
			AreaOfOneParkingPlace = ParkingSpaceArea,
			AdditionalPlaces = AdditionalParkingSpaces
		};
	}
}
