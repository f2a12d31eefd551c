/*
 * Holds the mix data for each flat type (its share, area interval and parking figures). It moves
 * this data by reflection between a list of FlatTypeData and the StructureRatio,
 * StructureIntervals and ParkingMultiplier objects, matching each public property name to a
 * FlatTypeData.Name. GetFromStructureRatio creates the list entries. AddStructureIntervals and
 * AddParkingStructure only fill in fields of entries that already exist, so they must run after
 * it. The To* extension methods rebuild the three objects from such a list, and FlatTypeCollection
 * adds a share-weighted parking figure on top of a List.
 */
using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements.Parameters
{
	/// <summary>
	/// Items live in the base list, which the private elements property refers to, so the
	/// hidden List members (AddRange, Remove, enumeration) act on this data.
	/// </summary>
	public class FlatTypeCollection<TFlatDataType> : List<TFlatDataType> where TFlatDataType : FlatTypeData
	{
		/// <summary>
		/// Returns the instance itself, so each call made through elements reaches the base List
		/// and not the new members declared below; without this, Add and the indexer would call
		/// themselves.
		/// </summary>
		private List<TFlatDataType> elements => this;

		public FlatTypeCollection()
		{
		}

		/// <summary>
		/// Copies initialElements into the base list; a null sequence makes AddRange throw
		/// ArgumentNullException.
		/// </summary>
		public FlatTypeCollection(IEnumerable<TFlatDataType> initialElements)
		{
			this.elements.AddRange(initialElements);
			this.Validate();
		}

		/// <summary>
		/// This hides List.Add rather than overriding it, so Validate runs only when the caller
		/// holds a FlatTypeCollection reference; a call through a List&lt;T&gt; reference goes
		/// straight to the base Add.
		/// </summary>
		public new void Add(TFlatDataType item)
		{
			this.elements.Add(item);
			this.Validate();
		}

		public new TFlatDataType this[int index] { get => this.elements[index]; set { this.elements[index] = value; this.Validate(); } }

		public new int Count => this.elements.Count;

		/// <summary>
		/// Sums ParkingRatio times Ratio over all items: shares 0.6 and 0.4 with parking ratios 1
		/// and 2 give 0.6 + 0.8 = 1.4. An empty collection gives 0.
		/// </summary>
		public double GetAvarageParkingPerApartment()
		{
			double parkingSpace = this.elements.Sum(x => x.ParkingRatio * x.Ratio);

			return parkingSpace;
		}

		private void Validate()
		{
			double summary = Math.Abs(this.elements.Sum(x => x.Ratio) - 1);
		}

		/// <summary>
		/// Returns the collection itself typed as List, not a copy, so changes made through the
		/// result change this collection.
		/// </summary>
		public List<TFlatDataType> GetData()
		{
			return this.elements;
		}
	}

	public static class FlatTypeConverter
	{
		/// <summary>
		/// Makes one FlatTypeData per public property, named after the property and with the
		/// property's value as Ratio; every property must hold a double, or the unboxing cast
		/// throws.
		/// </summary>
		public static List<FlatTypeData> GetFromStructureRatio(StructureRatio structureRatio)
		{
			List<FlatTypeData> flatTypeDatas = new List<FlatTypeData>();
			foreach (System.Reflection.PropertyInfo property in structureRatio.GetType().GetProperties())
			{
				FlatTypeData flatTypeData = new FlatTypeData(property.Name, (double)property.GetValue(structureRatio));
				flatTypeDatas.Add(flatTypeData);
			}

			return flatTypeDatas;
		}

		public static void AddStructureIntervals(ref List<FlatTypeData> flatTypes, StructureIntervals structureIntervals)
		{
			foreach (System.Reflection.PropertyInfo property in structureIntervals.GetType().GetProperties())
			{
				// First throws InvalidOperationException when no entry has the property's name, so
				// the list must already hold every name that StructureIntervals declares.
				FlatTypeData myFlatType = flatTypes.Where(x => x.Name == property.Name).First();
				Interval1D range = (Interval1D)property.GetValue(structureIntervals);
				myFlatType.Areas = range;
			}
		}

		public static void AddParkingStructure(ref List<FlatTypeData> flatTypes, ParkingMultiplier parkingMultiplier)
		{
			// A null multiplier is replaced by the ParkingMultiplier of BuildingZone.GetDefault().
			if (parkingMultiplier == null)
			{
				parkingMultiplier = BuildingZone.GetDefault().ParkingMultiplier;
			}

			foreach (System.Reflection.PropertyInfo property in parkingMultiplier.GetType().GetProperties())
			{
				// A property with no same-named flat type gives null and is skipped; the shared
				// AreaOfOneParkingPlace and AdditionalPlaces values are copied onto each matched
				// entry.
				FlatTypeData myFlatType = flatTypes.Where(x => x.Name == property.Name).FirstOrDefault();
				if (myFlatType != null)
				{
					double ratio = (double)property.GetValue(parkingMultiplier);
					myFlatType.ParkingRatio = ratio;
					myFlatType.AreaOfOneParkingPlace = parkingMultiplier.AreaOfOneParkingPlace;
					myFlatType.AdditionalPlaces = parkingMultiplier.AdditionalPlaces;
				}
			}
		}

		public static StructureRatio ToStructureRatio(this IEnumerable<FlatTypeData> flatDatas)
		{
			StructureRatio structureRatio = new StructureRatio();
			foreach (System.Reflection.PropertyInfo property in structureRatio.GetType().GetProperties())
			{
				string key = property.Name;
				FlatTypeData flatData = flatDatas.Where(x => x.Name.Equals(property.Name)).FirstOrDefault();
				// OtherFlat is never written, so it keeps whatever value the new StructureRatio
				// starts with; every other property needs a same-named entry, or the method
				// throws.
				if (key != "OtherFlat")
				{
					if (flatData == null)
					{
						throw new Exception("Flat Type missmatch");
					}

					property.SetValue(structureRatio, flatData.Ratio, null);
				}
			}

			return structureRatio;
		}

		public static StructureIntervals ToStructureIntervals(this IEnumerable<FlatTypeData> flatDatas)
		{
			StructureIntervals structureIntervals = new StructureIntervals();
			foreach (System.Reflection.PropertyInfo property in structureIntervals.GetType().GetProperties())
			{
				// Unlike ToStructureRatio, no property is exempt here: each one needs a same-named
				// entry.
				FlatTypeData flatData = flatDatas.FirstOrDefault(x => x.Name.Equals(property.Name));
				if (flatData == null)
				{
					throw new Exception("Flat Type miss match");
				}

				property.SetValue(structureIntervals, flatData.Areas, null);
			}

			return structureIntervals;
		}

		public static ParkingMultiplier ToParkingMultiplier(this IEnumerable<FlatTypeData> flatDatas)
		{
			ParkingMultiplier parkingMultiplier = new ParkingMultiplier();
			System.Reflection.PropertyInfo[] properties = parkingMultiplier.GetType().GetProperties();
			// The shared parking fields come from the first entry only; an empty sequence makes
			// First throw InvalidOperationException.
			parkingMultiplier.AdditionalPlaces = flatDatas.First().AdditionalPlaces;
			parkingMultiplier.AreaOfOneParkingPlace = flatDatas.First().AreaOfOneParkingPlace;
			foreach (System.Reflection.PropertyInfo property in properties)
			{
				// A property without a same-named entry keeps the value it already has.
				FlatTypeData flatData = flatDatas.Where(x => x.Name.Equals(property.Name)).FirstOrDefault();
				if (flatData != null)
				{
					property.SetValue(parkingMultiplier, flatData.ParkingRatio, null);
				}
			}

			return parkingMultiplier;
		}
	}

	/// <summary>
	/// Describes one flat type: its share in Ratio, its area and width intervals, and its parking
	/// figures; the two-argument constructor leaves the intervals and parking fields at their
	/// defaults.
	/// </summary>
	public class FlatTypeData
	{
		public string Name { get; set; }

		public double Ratio { get; set; }

		public Interval1D Areas { get; set; }

		public Interval1D OneSideWidths { get; set; }

		public Interval1D TwoSidesWidths { get; set; }

		public double ParkingRatio { get; set; }

		public double AreaOfOneParkingPlace { get; set; }

		public int AdditionalPlaces { get; set; }

		public FlatTypeData(string name, double ratio, Interval1D areas, Interval1D oneSideWidths, Interval1D twoSidesWidths, double parkingRatio)
		{
			this.Name = name;
			this.Ratio = ratio;
			this.Areas = areas;
			this.OneSideWidths = oneSideWidths;
			this.TwoSidesWidths = twoSidesWidths;
			this.ParkingRatio = parkingRatio;
		}

		public FlatTypeData(string name, double ratio)
		{
			this.Name = name;
			this.Ratio = ratio;
		}
	}
}
