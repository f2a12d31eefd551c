/*
 * Represents a building's flat mix as six non-negative integer counts: 0 to 4 bedrooms plus other
 * flats. The counts live in an immutable value type. Every result, whether from construction, the
 * arithmetic operators, presets or cloning, is built through a validating constructor, so any
 * negative count throws ArgumentException. Counts can be turned into fractions through
 * StructureRatio, which supplies the percentage table. They can also be multiplied by a
 * ParkingMultiplier to work out how many parking places are needed.
 */
using NextDesignerElements.Enums;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace NextDesignerElements
{
  /// <summary>
  /// Being a readonly struct, copies are independent and no count changes after construction.
  /// </summary>
  public readonly struct Structure : IClone<Structure>
  { 
    /// <summary>
    /// Number of 0-bedroom flats
    /// </summary>
    public int Flat0Bedroom { get; }
    /// <summary>
    /// Number of 1-bedroom flats
    /// </summary>
    public int Flat1Bedroom { get; }
    /// <summary>
    /// Number of 2-bedroom flats
    /// </summary>
    public int Flat2Bedrooms { get; }
    /// <summary>
    /// Number of 3-bedroom flats
    /// </summary>
    public int Flat3Bedrooms { get; }
    /// <summary>
    /// Number of 4-bedroom flats
    /// </summary>
    public int Flat4Bedrooms { get; }
    /// <summary>
    /// Number of undefined flats
    /// </summary>
    public int OtherFlat { get; }

    /// <summary>
    /// This structure consists of building flats.
    /// </summary>
    /// <param name="flat0Bedroom">Number of 0-bedroom flats.</param>
    /// <param name="flat1Bedroom">Number of 1-bedroom flats.</param>
    /// <param name="flat2Bedrooms">Number of 2-bedroom flats.</param>
    /// <param name="flat3Bedrooms">Number of 3-bedroom flats.</param>
    /// <param name="flat4Bedrooms">Number of 4-bedroom flats.</param>
    /// <exception cref="ArgumentException"></exception>
    public Structure(int flat0Bedroom, int flat1Bedroom, int flat2Bedrooms, int flat3Bedrooms, int flat4Bedrooms)
    {
      // Each count is checked on its own, so a single negative value such as (2, -1, 0, 0, 0)
      // rejects the whole structure.
      if (flat0Bedroom < 0 || flat1Bedroom < 0 || flat2Bedrooms < 0 || flat3Bedrooms < 0 || flat4Bedrooms < 0)
      {
        throw new ArgumentException("M1/M2/M3/M4/M5 cannot be negative values");
      }

      Flat0Bedroom = flat0Bedroom;
      Flat1Bedroom = flat1Bedroom;
      Flat2Bedrooms = flat2Bedrooms;
      Flat3Bedrooms = flat3Bedrooms;
      Flat4Bedrooms = flat4Bedrooms;
      // OtherFlat is not a parameter of this overload, so it is set to zero.
      OtherFlat = 0;
    }

    /// <summary>
    /// This structure consists of building flats.
    /// </summary>
    /// <param name="flat0Bedroom">Number of 0-bedroom flats.</param>
    /// <param name="flat1Bedroom">Number of 1-bedroom flats.</param>
    /// <param name="flat2Bedrooms">Number of 2-bedroom flats.</param>
    /// <param name="flat3Bedrooms">Number of 3-bedroom flats.</param>
    /// <param name="flat4Bedrooms">Number of 4-bedroom flats.</param>
    /// <param name="otherFlat">Number of other flats.</param>
    /// <exception cref="ArgumentException"></exception>
    [JsonConstructor]
    public Structure(int flat0Bedroom, int flat1Bedroom, int flat2Bedrooms, int flat3Bedrooms, int flat4Bedrooms, int otherFlat)
    {
      // Deserialization goes through this constructor, so JSON input gets the same negativity
      // check, including OtherFlat.
      if (flat0Bedroom < 0 || flat1Bedroom < 0 || flat2Bedrooms < 0 || flat3Bedrooms < 0 || flat4Bedrooms < 0 || otherFlat < 0)
      {
        throw new ArgumentException("M1/M2/M3/M4/M5 cannot be negative values");
      }

      Flat0Bedroom = flat0Bedroom;
      Flat1Bedroom = flat1Bedroom;
      Flat2Bedrooms = flat2Bedrooms;
      Flat3Bedrooms = flat3Bedrooms;
      Flat4Bedrooms = flat4Bedrooms;
      OtherFlat = otherFlat;
    }

    /// <summary>
    /// Creates a new structure that is identical to this one.
    /// </summary>
    public Structure Clone()
    {
      // All six counts, OtherFlat included, are copied; they are already non-negative, so
      // validation passes.
      return new Structure(Flat0Bedroom, Flat1Bedroom, Flat2Bedrooms, Flat3Bedrooms, Flat4Bedrooms, OtherFlat);
    }

    public override string ToString()
    {
      return "0-bedroom flat: " + Flat0Bedroom.ToString() + ", 1-bedroom flat: " + Flat1Bedroom.ToString() + ", 2-bedrooms flat: " + Flat2Bedrooms.ToString() + ", 3-bedrooms flat: " + Flat3Bedrooms.ToString() + ", 4-bedrooms flat: " + Flat4Bedrooms.ToString() + ", Other flats: " + OtherFlat.ToString();
    }

    public StructureRatio ToStructureRatio()
    {
      // Divides each count by the total; StructureRatio returns all-zero fractions for an all-zero
      // structure instead of dividing by zero.
      return new StructureRatio(this);
    }

    public bool IsZero()
    {
      // True only when all six counts, OtherFlat included, are zero; StructureRatio uses this to
      // guard its division by the total.
      return Flat0Bedroom == 0 && Flat1Bedroom == 0 && Flat2Bedrooms == 0 && Flat3Bedrooms == 0 && Flat4Bedrooms == 0 && OtherFlat == 0 ;
    }

    public int Sum()
    {
      return Flat0Bedroom + Flat1Bedroom + Flat2Bedrooms + Flat3Bedrooms + Flat4Bedrooms + OtherFlat;
    }

    /// <summary>
    /// Get the required number of parkings for the structure.
    /// </summary>
    /// <param name="parkingMultiplier"></param>
    /// <returns></returns>
    public int GetNumberOfParkingPlacesRequired(ParkingMultiplier parkingMultiplier)
    {
      // Rounding happens per flat type before summing, so the result can exceed rounding the
      // overall product. For example, one 1-bedroom and one 2-bedroom flat at 1.5 each give 2 + 2
      // = 4 places, not ceil(3.0) = 3. AdditionalPlaces is then added on top.
      return (this * parkingMultiplier).Sum() + parkingMultiplier.AdditionalPlaces;
    }

    // #############################################################################################################
    //                                          Operators
    // -------------------------------------------------------------------------------------------------------------

    public static Structure operator +(Structure a, Structure b)
    {
      // Adds count by count, and the constructor validates the result again.
      return new Structure(a.Flat0Bedroom + b.Flat0Bedroom, a.Flat1Bedroom + b.Flat1Bedroom, a.Flat2Bedrooms + b.Flat2Bedrooms, a.Flat3Bedrooms + b.Flat3Bedrooms, a.Flat4Bedrooms + b.Flat4Bedrooms, a.OtherFlat + b.OtherFlat);
    }
    public static Structure operator -(Structure a, Structure b)
    {
      // If b has more of any flat type than a, the negative count makes the constructor throw
      // ArgumentException rather than return a deficit.
      return new Structure(a.Flat0Bedroom - b.Flat0Bedroom, a.Flat1Bedroom - b.Flat1Bedroom, a.Flat2Bedrooms - b.Flat2Bedrooms, a.Flat3Bedrooms - b.Flat3Bedrooms, a.Flat4Bedrooms - b.Flat4Bedrooms, a.OtherFlat - b.OtherFlat);
    }

    /// <summary>
    /// Scale up the structure by integer.
    /// </summary>
    /// <param name="structure"></param>
    /// <param name="number"></param>
    /// <returns></returns>
    public static Structure operator *(Structure structure, int number)
    {
      // A factor of zero gives the zero structure; a negative factor with any non-zero count
      // throws ArgumentException.
      return new Structure(structure.Flat0Bedroom * number, structure.Flat1Bedroom * number, structure.Flat2Bedrooms * number, structure.Flat3Bedrooms * number, structure.Flat4Bedrooms * number, structure.OtherFlat * number);
    }

    /// <summary>
    /// For each kind of flat, get the required number of parkings.
    /// </summary>
    /// <param name="structure"></param>
    /// <param name="parkingMultiplier"></param>
    /// <returns></returns>
    public static Structure operator *(Structure structure, ParkingMultiplier parkingMultiplier)
    {
      // Each product is rounded up to a whole place, so 3 flats at 1.2 give 3.6, stored as 4.
      return new Structure(
          (int)Math.Ceiling(structure.Flat0Bedroom * parkingMultiplier.Flat0Bedroom),
          (int)Math.Ceiling(structure.Flat1Bedroom * parkingMultiplier.Flat1Bedroom),
          (int)Math.Ceiling(structure.Flat2Bedrooms * parkingMultiplier.Flat2Bedrooms),
          (int)Math.Ceiling(structure.Flat3Bedrooms * parkingMultiplier.Flat3Bedrooms),
          (int)Math.Ceiling(structure.Flat4Bedrooms * parkingMultiplier.Flat4Bedrooms),
          (int)Math.Ceiling(structure.OtherFlat * parkingMultiplier.OtherFlat));
    }

    public static Structure operator /(Structure structure, int number)
    {
      // Integer division truncates each count, so (5, 3, 0, 0, 0, 1) / 2 gives (2, 1, 0, 0, 0, 0);
      // a divisor of zero throws DivideByZeroException.
      return new Structure(structure.Flat0Bedroom / number, structure.Flat1Bedroom / number, structure.Flat2Bedrooms / number, structure.Flat3Bedrooms / number, structure.Flat4Bedrooms / number, structure.OtherFlat / number);
    }

    // #############################################################################################################
    //                                          Static presets
    // -------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Create a new structure based on the specific FlatType.
    /// </summary>
    /// <param name="spaceType"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public static Structure CreateFromFlatType(SpaceType spaceType)
    {
      // Each flat type maps to a structure holding one flat of that type. Circulation, NotFlat and
      // Core contribute no flats, and any other SpaceType value throws ArgumentException.
      return spaceType switch
      {
        SpaceType.Flat0Bedroom => new Structure(1, 0, 0, 0, 0, 0),
        SpaceType.Flat1Bedroom => new Structure(0, 1, 0, 0, 0, 0),
        SpaceType.Flat2Bedrooms => new Structure(0, 0, 1, 0, 0, 0),
        SpaceType.Flat3Bedrooms => new Structure(0, 0, 0, 1, 0, 0),
        SpaceType.Flat4Bedrooms => new Structure(0, 0, 0, 0, 1, 0),
        SpaceType.OtherFlat => new Structure(0, 0, 0, 0, 0, 1),
        SpaceType.Circulation => new Structure(0, 0, 0, 0, 0, 0),
        SpaceType.NotFlat => new Structure(0, 0, 0, 0, 0, 0),
        SpaceType.Core => new Structure(0, 0, 0, 0, 0, 0),
        _ => throw new ArgumentException("Unrecognized Flat Type"),
      };
    }

    public static Structure CreateZeroStructure()
    {
      return new Structure(0, 0, 0, 0, 0, 0);
    }

    public static Structure Sum(List<Structure> structures)
    {
      // Starting from zero means an empty list yields the zero structure; each addition runs
      // through operator + and its validation.
      Structure sum = new(0, 0, 0, 0, 0, 0);
      foreach (Structure structure in structures)
      {
        sum += structure;
      }
      return sum;
    }

    public DataTable GetTable()
    {
      // Percentages are the StructureRatio fractions times 100, so counts (1, 1, 2, 0, 0, 0) give
      // 25, 25 and 50 percent.
      StructureRatio r = ToStructureRatio();
      DataTable table = new();
      table.Columns.Add("StructureRatio_SpaceType", typeof(string));
      table.Columns.Add("Structure_Count", typeof(int));
      table.Columns.Add("%", typeof(double));

      // The OtherFlat row is added only when such flats exist, and it is then placed before the
      // bedroom rows. The five bedroom rows are always added, even with zero counts.
      if (OtherFlat > 0)
      {
        DataRow rowOther = table.NewRow();
        rowOther["StructureRatio_SpaceType"] = "StructureRatio_OtherFlat";
        rowOther["Structure_Count"] = OtherFlat;
        rowOther["%"] = r.OtherFlat * 100;
        table.Rows.Add(rowOther);
      }

      // For an all-zero structure every percentage is 0, because the ratio's fractions are all
      // zero.
      DataRow row0 = table.NewRow();
      row0["StructureRatio_SpaceType"] = "StructureRatio_Flat0Bedroom";
      row0["Structure_Count"] = Flat0Bedroom;
      row0["%"] = r.Flat0Bedroom * 100;
      table.Rows.Add(row0);

      DataRow row1 = table.NewRow();
      row1["StructureRatio_SpaceType"] = "StructureRatio_Flat1Bedroom";
      row1["Structure_Count"] = Flat1Bedroom;
      row1["%"] = r.Flat1Bedroom * 100;
      table.Rows.Add(row1);

      DataRow row2 = table.NewRow();
      row2["StructureRatio_SpaceType"] = "StructureRatio_Flat2Bedrooms";
      row2["Structure_Count"] = Flat2Bedrooms;
      row2["%"] = r.Flat2Bedrooms * 100;
      table.Rows.Add(row2);

      DataRow row3 = table.NewRow();
      row3["StructureRatio_SpaceType"] = "StructureRatio_Flat3Bedrooms";
      row3["Structure_Count"] = Flat3Bedrooms;
      row3["%"] = r.Flat3Bedrooms * 100;
      table.Rows.Add(row3);

      DataRow row4 = table.NewRow();
      row4["StructureRatio_SpaceType"] = "StructureRatio_Flat4Bedrooms";
      row4["Structure_Count"] = Flat4Bedrooms;
      row4["%"] = r.Flat4Bedrooms * 100;
      table.Rows.Add(row4);

      return table;
    }
  }
}
