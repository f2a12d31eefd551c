/*
 * Wraps a non-null list of space masses and derives totals from it: total floor area, flats area
 * (optionally scaled by a ratio) and a Structure summed from each mass's space type, along with
 * its ratio. These figures are exported either as numeric Result outputs or as string properties
 * attached to an ElementScene with one element per mass. Group comparison hands off to the list
 * comparison in SpaceMass.
 */
namespace NextDesignerElements
{
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using NextDesignerGeometry.Extensions;
    using NextDesignerGeometry.Geometry;
    using NextDesignerGeometry.Interfaces;
    using NextDesignerMathematics.Converters;
    using NextDesignerMathematics.Interfaces;
    using NextDesignerMathematics.Optimization;

    public class SpaceMassesGroup : IClone<SpaceMassesGroup>, IComparableWithinTolerance
    {
        private List<SpaceMass> _spaceMasses;
        public List<SpaceMass> SpaceMasses
        {
            get
            {
                return this._spaceMasses;
            }
            private set
            {
                // A null list throws here. Because the constructor assigns through this setter, a
                // group never holds null. The list is stored without copying, so later changes to
                // the caller's list show up in the group.
                this._spaceMasses = value ?? throw new System.ArgumentException("Space Masses Group cannot be null");
            }
        }

        public SpaceMassesGroup(List<SpaceMass> spaceMasses)
        {
            this.SpaceMasses = spaceMasses;
        }

        public SpaceMassesGroup Clone()
        {
            // Clone(false) keeps each mass's guid, so the clone tolerance-equals the original.
            return new SpaceMassesGroup(this.SpaceMasses.Select(x => x.Clone(false)).ToList());
        }

        public override string ToString()
        {
            return $"Group with {this.SpaceMasses.Count} Space Masses";
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            var anotherSpaceMassesGroup = another as SpaceMassesGroup;
            return anotherSpaceMassesGroup != null && (this.ToleranceEquals(anotherSpaceMassesGroup));
        }

        public Result ToResult(Input input)
        {
            // The ratio is computed once and reused for six outputs. SortedDictionary keeps its
            // keys sorted by string comparison.
            var structureRatio = this.GetStructureRatio();

            return new Result(new SortedDictionary<string, double>
            {
                { this.ToClassAndOutputKey(nameof(StructureRatio.Flat0Bedroom)), structureRatio.Flat0Bedroom },
                { this.ToClassAndOutputKey(nameof(StructureRatio.Flat1Bedroom)), structureRatio.Flat1Bedroom },
                { this.ToClassAndOutputKey(nameof(StructureRatio.Flat2Bedrooms)), structureRatio.Flat2Bedrooms },
                { this.ToClassAndOutputKey(nameof(StructureRatio.Flat3Bedrooms)), structureRatio.Flat3Bedrooms },
                { this.ToClassAndOutputKey(nameof(StructureRatio.Flat4Bedrooms)), structureRatio.Flat4Bedrooms },
                { this.ToClassAndOutputKey(nameof(StructureRatio.OtherFlat)), structureRatio.OtherFlat },
                { this.ToClassAndOutputKey("GetFlatsAreaWithRatio"), this.GetFlatsArea(input.ProjectData.FlatsAreaRatio) },
            });
        }

        public double GetTotalFloorArea()
        {
            return this.SpaceMasses.Sum(x => x.GetTotalFloorArea());
        }

        public double GetFlatsArea()
        {
             // Only masses passing IsFlat are summed. Example: a Flat1Bedroom mass of area 50 and
             // a Core mass of area 20 give a flats area of 50 and a total of 70, and a ratio of
             // 0.8 gives 40.
             var flats =  new SpaceMassesGroup(this.SpaceMasses.FindAll(x => x.IsFlat()));
             return flats.GetTotalFloorArea();
        }

        public double GetFlatsArea(double ratio)
        {
            return this.GetFlatsArea() * ratio;
        }

        public Structure GetStructure()
        {
            List<Structure> structures = new List<Structure>();
            foreach (var spaceMass in this.SpaceMasses)
            {
                // Every mass's type is passed, flat or not, and Structure.Sum combines the
                // per-mass structures into one.
                structures.Add(Structure.CreateFromFlatType(spaceMass.SpaceType));
            }
            
            return Structure.Sum(structures);
        }

        public StructureRatio GetStructureRatio()
        {
            return this.GetStructure().ToStructureRatio();
        }

        /// <summary>
        /// Reports the same figures as ToResult plus mass count, total area and unscaled flats
        /// area, all as strings. The input is read for ProjectData.FlatsAreaRatio.
        /// </summary>
        public Dictionary<string, string> ToProperties(Input input)
        {
            return new Dictionary<string, string>()
            {
                { this.ToClassAndOutputKey("SpaceMassesCount"), this.SpaceMasses.Count.ToString() },
                { this.ToClassAndOutputKey(nameof(GetTotalFloorArea)), this.GetTotalFloorArea().ToStringReport() },
                { this.ToClassAndOutputKey(nameof(GetFlatsArea)), this.GetFlatsArea().ToStringReport() },
                { this.ToClassAndOutputKey("GetFlatsAreaWithRatio"), this.GetFlatsArea(input.ProjectData.FlatsAreaRatio).ToStringReport() },
                { this.ToClassAndOutputKey(nameof(GetStructure)), this.GetStructure().ToString() },
                { this.ToClassAndOutputKey(nameof(GetStructureRatio)), this.GetStructureRatio().ToString() },
            };
        }

        public ElementScene ToElementScene(Input input)
        {
            List<Element> elements = new List<Element>();
            foreach (var spaceMass in this.SpaceMasses)
            {
                // Elements follow list order, one per mass. The group's properties become the
                // scene's properties.
                elements.Add(spaceMass.ToElement());
            }

            return new ElementScene(elements, this.ToProperties(input));
        }

        private bool ToleranceEquals(SpaceMassesGroup another)
        {
            // Masses are compared pairwise in list order, own guids included.
            return SpaceMass.ToleranceEquals(this.SpaceMasses, another.SpaceMasses);
        }
    }
}
