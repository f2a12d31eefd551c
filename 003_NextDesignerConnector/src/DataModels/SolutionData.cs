/*
 * Summarizes a generated solution for selection lists: name, rank, generation, areas, analysis
 * scores and utilization ratios, plus a star flag that records changes. The constructor reads the
 * name and rank from the solution's data and computes areas only when building masses exist. It
 * takes scores from analysis results when they are present, and averages check-zone property
 * values for the two utilization ratios. Equality and hashing use the GUID alone.
 */
using Connector.Interfaces;
using NextDesignerElements;
using CallaNex.Settings.Enums;
using NextDesignerGeometry.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NextDesignerConnector.Interfaces;
using NextDesignerGeometry.Geometry;

namespace NextDesignerConnector.DataModels
{
    public class SolutionData : ISelectable, IEquatable<SolutionData>
    {
        public String Name { get; set; }
        public String Generation { set; get; }

        private bool _isStar;
        public bool IsStar {
            get { return _isStar; }
            set 
            {
                // Only an actual change sets IsChanged; since the field starts false, the
                // constructor's IsStar = false leaves IsChanged false.
                if(_isStar != value)
                    IsChanged = true ;
                _isStar = value ;
            } 
        }

        public Guid Guid {set; get;}

        public double GA { set; get; }
        public double BA { set; get; }
        public double FA { set; get; }
        public double BAU { set; get; }
        public double FAU { set; get; }
        public double DayLightScore { set; get; }
        public double ObscuringScore { set; get; }
        public String IconPath { set; get; }
        public String FilePath { set; get; }
        public bool IsVisable { set; get; }
        public int Rank { set; get; }
        public bool IsChanged { set; get; }


        public IEnumerable<Guid> CurrentPopulation { get; set; } 


        public SolutionData(Solution solution,String iconPath, string generation = "")
        {
            Guid = solution.Guid;
            IconPath = iconPath;
            Name = solution.Data[SolutionDataKeyEnum.SolutionName.ToString()];
            // int.Parse throws FormatException when the stored rank text is not an integer.
            Rank = int.Parse(solution.Data[SolutionDataKeyEnum.Optimization_rank.ToString()]);
            Generation = generation;
            IsStar = false;

            if (solution.PhysicalModel != null && solution.PhysicalModel.BuildingMasses != null)
            {
                // The outer check already rules out a null list, so this skips only an empty one,
                // which leaves GA, FA and BA at 0.
                if (solution.PhysicalModel.BuildingMasses?.Count != 0)
                {
                    GA = solution.GetTotalFloorArea();
                    FA = solution.GetFlatsAreaWithRatio();
                    BA = solution.GetTotalBuildingArea();
                }
            }


            if (solution.ResultModels!=null)
            {
                var r = solution.GetResultFromAnalyses();
                // SingleOrDefault gives 0 when no factor key contains the text, and throws
                // InvalidOperationException when more than one does.
                DayLightScore = r.Factors.Where(result => result.Key.Contains("Daylight")).Select(x => x.Value).SingleOrDefault();
                ObscuringScore = r.Factors.Where(result => result.Key.Contains("Obstructing")).Select(x => x.Value).SingleOrDefault();
            }

            var solutionScene =  solution.ToElementScene();
            var checkZoneScene = solutionScene.GetFiltered(new HashSet<string> { nameof(CheckZone) });
            // Values that do not parse with the invariant culture are dropped before averaging.
            // Example: values "0.8", "n/a" and "0.6" give (0.8 + 0.6) / 2 = 0.7. With no parsable
            // value, the double division 0 / 0 gives NaN.
            var fau = checkZoneScene.Elements.SelectMany(e => e.Properties).Where(p => p.Key == "O: Floor Area Ratio Above ground Utilization").Select(p => double.TryParse(p.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : (double?) null).Where(d => d.HasValue).Select(d => d.Value);
            FAU = fau.Sum() / fau.Count();
            var bdc = checkZoneScene.Elements.SelectMany(e => e.Properties).Where(p => p.Key == "O: Building Coverage Ratio Utilization").Select(p => double.TryParse(p.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : (double?) null).Where(d => d.HasValue).Select(d => d.Value);
            BAU = bdc.Sum() / bdc.Count();

            
        }

        public bool Equals(SolutionData other)
        {
            if (other == null)
                return false;

            // Two instances are equal when their GUIDs match, whatever their other values;
            // GetHashCode uses the same GUID, so hashed collections agree with Equals.
            return Guid.Equals(other.Guid);
        }
        
        public override bool Equals(object obj)
        {
            var other = obj as SolutionData;
            return (other != null) && Equals(other);
        }
        
        public override int GetHashCode()
        {
           
            return Guid.GetHashCode();
        }
    }
}
