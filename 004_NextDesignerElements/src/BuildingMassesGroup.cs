/*
 * Wraps a list of building masses as one design result and sums their floor and footprint areas
 * for reports, ratios and a scene of per-mass elements. The list passed in is kept by reference,
 * not copied, so later changes to it show in the group. Clone, by contrast, copies every mass.
 */
using NextDesignerElements.Interfaces;
using NextDesignerElements.Extensions;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements
{
    public class BuildingMassesGroup : IElementSceneConvertable, IProperties, IResult, IClone<BuildingMassesGroup>, IComparableWithinTolerance
    {
        #region Private Fields
        private List<BuildingMass> _buildingMasses;
        #endregion

        #region Public Properties

        public List<BuildingMass> BuildingMasses
        {
            get { return _buildingMasses; }
            // Null is rejected with an ArgumentException; an empty list is accepted and gives zero
            // totals.
            private set 
            {
                _buildingMasses = value ?? throw new ArgumentException("Building Masses Group cannot be null");
            }
        }

        #endregion

        public BuildingMassesGroup(List<BuildingMass> buildingMasses)
        {
            BuildingMasses = buildingMasses;
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            return (another is BuildingMassesGroup buildingMassesGroup) && ToleranceEquals(buildingMassesGroup);
        }

        /// <summary>
        /// Each copy keeps its mass's Guid, so the clone compares equal to this group.
        /// </summary>
        public BuildingMassesGroup Clone()
        {
            return new BuildingMassesGroup(BuildingMasses.Select(x => x.Clone(false)).ToList());
        }

        public override string ToString()
        {
            return $"Group with {BuildingMasses.Count} Building Masses";
        }

        /// <summary>
        /// A SortedDictionary, so the two outputs are ordered by key.
        /// </summary>
        public Result ToResult()
        {
            return new Result(new SortedDictionary<string, double>()
            {
                {this.ToClassAndOutputKey(nameof(GetTotalFloorArea)), GetTotalFloorArea()},
                {this.ToClassAndOutputKey(nameof(GetTotalBuildingArea)), GetTotalBuildingArea()}
            });
        }

        public double GetTotalFloorArea()
        {
            return BuildingMasses.Sum(x=>x.GetTotalFloorArea());
        }

        public double GetTotalBuildingArea()
        {
            return BuildingMasses.Sum(x => x.GetBuildingArea());
        }

        /// <summary>
        /// Example: a total floor area of 1200 on a site of 400 gives 3.0. A site area of zero
        /// yields infinity, or NaN when the floor area is also zero, by floating-point division.
        /// </summary>
        public double GetFloorAreaRatio(double siteArea)
        {
            return GetTotalFloorArea() / siteArea;
        }

        /// <summary>
        /// Divides footprint area by site area; a site area of zero behaves as in
        /// GetFloorAreaRatio.
        /// </summary>
        public double GetBuildingCoverageRatio(double siteArea)
        {
            return GetTotalBuildingArea() / siteArea;
        }

        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                {this.ToClassAndOutputKey($"{nameof(BuildingMasses)}Count"), BuildingMasses.Count.ToString()},
                {this.ToClassAndOutputKey(nameof(GetTotalFloorArea)), GetTotalFloorArea().ToStringReport()},
                {this.ToClassAndOutputKey(nameof(GetTotalBuildingArea)), GetTotalBuildingArea().ToStringReport()}
            };
        }

        /// <summary>
        /// Adds one element per mass, in list order, and attaches the group's properties to the
        /// scene.
        /// </summary>
        public ElementScene ToElementScene()
        {
            var elements = new List<Element>();
            foreach (var buildingMass in BuildingMasses)
            {
                elements.Add(buildingMass.ToElement());
            }
            return new ElementScene(elements, ToProperties());
        }

        #region  Private Methods

        /// <summary>
        /// The comparison depends on order and on Guids: the same masses in another order, or
        /// clones with new Guids, compare unequal.
        /// </summary>
        private bool ToleranceEquals(BuildingMassesGroup another)
        {
            return BuildingMass.ToleranceEquals(BuildingMasses, another.BuildingMasses);

        }
        #endregion
    }
}
