using Newtonsoft.Json;
using NextDesignerElements.Extensions;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;

namespace NextDesignerElements
{
  /// <summary>
  /// Class used to hold Flat Types
  /// </summary>
  public class StructureRatio : IProperties, IClone<StructureRatio>
  {   
    /// <summary>
    /// The fraction of 0-bedroom flats.
    /// </summary>
    public double Flat0Bedroom { get; set; }
    /// <summary>
    /// The fraction of 1-bedroom flats.
    /// </summary>
    public double Flat1Bedroom { get; set; }    
    /// <summary>
    /// The fraction of 2-bedroom flats.
    /// </summary>
    public double Flat2Bedrooms { get; set; }
    /// <summary>
    /// The fraction of 3-bedroom flats.
    /// </summary>
    public double Flat3Bedrooms { get; set; }
    /// <summary>
    /// The fraction of 4-bedroom flats.
    /// </summary>
    public double Flat4Bedrooms { get; set; }
    /// <summary>
    /// The fraction of other flats.
    /// </summary>
    public double OtherFlat { get; set; }

    /// <summary>
    /// Parameterless constructor giving all-zero fractions, since the setters are public and values
    /// may be filled in afterwards.
    /// </summary>
    public StructureRatio()
    {
      Flat0Bedroom = 0;
      Flat1Bedroom = 0;
      Flat2Bedrooms = 0;
      Flat3Bedrooms = 0;
      Flat4Bedrooms = 0;
      OtherFlat = 0;
    }

    /// <summary>
    /// Other flats are fixed at zero here. The inputs are not normalised, so the fractions need not
    /// add up to 1.
    /// </summary>
    public StructureRatio(double flat0Bedroom, double flat1Bedroom, double flat2Bedrooms, double flat3Bedrooms, double flat4Bedrooms)
    {
      if(flat0Bedroom < 0.0 || flat1Bedroom < 0.0 || flat2Bedrooms < 0.0 || flat3Bedrooms < 0.0 || flat4Bedrooms < 0.0)
      {
        throw new ArgumentException("Structure Ratio values cannot be negative");
      }

      Flat0Bedroom = flat0Bedroom;
      Flat1Bedroom = flat1Bedroom;
      Flat2Bedrooms = flat2Bedrooms;
      Flat3Bedrooms = flat3Bedrooms;
      Flat4Bedrooms = flat4Bedrooms;
      OtherFlat = 0;
    }

    /// <summary>
    /// Newtonsoft.Json deserialises through this constructor, so saved negative values throw
    /// ArgumentException on load.
    /// </summary>
    [JsonConstructor]
    public StructureRatio(double flat0Bedroom, double flat1Bedroom, double flat2Bedrooms, double flat3Bedrooms, double flat4Bedrooms, double otherFlat)
    {
      if (flat0Bedroom < 0.0 || flat1Bedroom < 0.0 || flat2Bedrooms < 0.0 || flat3Bedrooms < 0.0 || flat4Bedrooms < 0.0 || otherFlat < 0.0)
      {
        throw new ArgumentException("Structure Ratio values cannot be negative");
      }

      Flat0Bedroom = flat0Bedroom;
      Flat1Bedroom = flat1Bedroom;
      Flat2Bedrooms = flat2Bedrooms;
      Flat3Bedrooms = flat3Bedrooms;
      Flat4Bedrooms = flat4Bedrooms;
      OtherFlat = otherFlat;
    }

    /// <summary>
    /// This StructureRatio will conform with the given structure.
    /// </summary>
    /// <param name="structure"></param>
    public StructureRatio(Structure structure)
    {
      // In the case of an empty structure, return empty result.
      if (structure.IsZero())
      {
        // Returning zeros here avoids dividing by a zero total, which would fill every field with
        // NaN.
        Flat0Bedroom = 0;
        Flat1Bedroom = 0;
        Flat2Bedrooms = 0;
        Flat3Bedrooms = 0;
        Flat4Bedrooms = 0;
        OtherFlat = 0;
        return;
      }

      // Fractions are over all six types, other flats included, so they add up to 1 up to
      // rounding. For counts 1, 3, 0, 0, 0 and 0 other, they are 0.25 and 0.75.
      int totalCount = structure.Flat0Bedroom + structure.Flat1Bedroom + structure.Flat2Bedrooms + structure.Flat3Bedrooms + structure.Flat4Bedrooms + structure.OtherFlat;
      Flat0Bedroom = ((double)structure.Flat0Bedroom) / totalCount;
      Flat1Bedroom = ((double)structure.Flat1Bedroom) / totalCount;
      Flat2Bedrooms = ((double)structure.Flat2Bedrooms) / totalCount;
      Flat3Bedrooms = ((double)structure.Flat3Bedrooms) / totalCount;
      Flat4Bedrooms = ((double)structure.Flat4Bedrooms) / totalCount;
      OtherFlat = ((double)structure.OtherFlat) / totalCount;
    }
    /// <summary>
    /// Copies go through the checked constructor, so negative values set via the public setters
    /// make Clone throw.
    /// </summary>
    public StructureRatio Clone()
    {
      return new StructureRatio(Flat0Bedroom, Flat1Bedroom, Flat2Bedrooms, Flat3Bedrooms, Flat4Bedrooms, OtherFlat);
    }

    public override string ToString()
    {
      return "0-bedroom flat Fraction: " + Flat0Bedroom.ToStringReport() + ", 1-bedroom flat Fraction: " + Flat1Bedroom.ToStringReport() + ", 2-bedrooms flat Fraction: " + Flat2Bedrooms.ToStringReport() + ", 3-bedrooms flat Fraction: " + Flat3Bedrooms.ToStringReport() + ", 4-bedrooms flat Fraction: " + Flat4Bedrooms.ToStringReport() + ", Other flats Fraction: " + OtherFlat.ToStringReport();
    }

    public Dictionary<string, string> ToProperties()
    {
      return new Dictionary<string, string>
      {
        {this.ToClassAndPropertyKey(nameof(Flat0Bedroom)), Flat0Bedroom.ToStringReport() },
        {this.ToClassAndPropertyKey(nameof(Flat1Bedroom)), Flat1Bedroom.ToStringReport() },
        {this.ToClassAndPropertyKey(nameof(Flat2Bedrooms)), Flat2Bedrooms.ToStringReport() },
        {this.ToClassAndPropertyKey(nameof(Flat3Bedrooms)), Flat3Bedrooms.ToStringReport() },
        {this.ToClassAndPropertyKey(nameof(Flat4Bedrooms)), Flat4Bedrooms.ToStringReport() },
        {this.ToClassAndPropertyKey(nameof(OtherFlat)), OtherFlat.ToStringReport() },
      };
    }

    /// <summary>
    /// This is an approximate euclidean distance between 2 ratios only due to the rounding to allowed integers in the generation scheme
    /// </summary>
    /// <param name="anotherRatio">The instance to compare this structure ratio to.</param>
    /// <returns></returns>
    public double GetDistanceTo(StructureRatio anotherRatio)
    {
      // The distance runs over all six fractions, other flats included. Two ratios that each put
      // everything in a different single type are sqrt(2) apart, which is the largest possible
      // distance for normalised ratios.
      return Math.Sqrt(Math.Pow(Flat0Bedroom-anotherRatio.Flat0Bedroom, 2) + Math.Pow(Flat1Bedroom - anotherRatio.Flat1Bedroom, 2) + Math.Pow(Flat2Bedrooms - anotherRatio.Flat2Bedrooms, 2) + Math.Pow(Flat3Bedrooms - anotherRatio.Flat3Bedrooms, 2) + Math.Pow(Flat4Bedrooms - anotherRatio.Flat4Bedrooms, 2) + Math.Pow(OtherFlat - anotherRatio.OtherFlat, 2));
    }

    /// <summary>
    /// Check the equality between 2 StructureRatio within a numerical tolerance.
    /// </summary>
    /// <param name="another"></param>
    /// <returns></returns>
    public bool NumericalToleranceEquals(StructureRatio another)
    {
      // Each field is compared separately, so the result depends on a per-value tolerance, not on
      // the distance between ratios.
      if (!another.Flat0Bedroom.NumericalToleranceEquals(Flat0Bedroom)) { return false; }
      if (!another.Flat1Bedroom.NumericalToleranceEquals(Flat1Bedroom)) { return false; }
      if (!another.Flat2Bedrooms.NumericalToleranceEquals(Flat2Bedrooms)) { return false; }
      if (!another.Flat3Bedrooms.NumericalToleranceEquals(Flat3Bedrooms)) { return false; }
      if (!another.Flat4Bedrooms.NumericalToleranceEquals(Flat4Bedrooms)) { return false; }
      if (!another.OtherFlat.NumericalToleranceEquals(OtherFlat)) { return false; }
      return true;
    }
  }
}
