/*
 * A Mass that adds a space type and a level to its bottom outline and level heights, with its own
 * guid and a parent guid. It converts itself into a coloured, extruded render element carrying a
 * property dictionary, and it compares to other space masses within numerical tolerance. The JSON
 * constructor keeps the given guids. The other constructor creates a fresh guid and takes the
 * parent guid from a parent element. The two equality methods differ only in whether the mass's
 * own Guid must match.
 */
namespace NextDesignerElements
{
    using NextDesignerGeometry.Geometry;
    using NextDesignerElements.Settings;
    using NextDesignerGeometry.Extensions;
    using NextDesignerMathematics.Interfaces;
    using NextDesignerMathematics.Converters;
    using NextDesignerGeometry.Interfaces;
    using NextDesignerElements.Enums;
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using Newtonsoft.Json;
    using NextDesignerElements.Interfaces;
    using System;
    public class SpaceMass : Mass, IElementConvertable, IProperties, IComparableWithinTolerance, ICloneElementWithGuidOrWithout<SpaceMass>
    {
        public SpaceType SpaceType { get; set; }
        public int Level { get; set; }

        [JsonConstructor]
        public SpaceMass(Polyline bottomOutline, List<double> levelHeights, SpaceType spaceType, int level, Guid guid, Guid parentGuid)
        {
            // The outline is stored as a clone and the heights are copied with ToList, so changing
            // the caller's list later does not change this mass.
            this.BottomOutline = bottomOutline.Clone();
            this.LevelHeights = levelHeights.ToList();
            this.SpaceType = spaceType;
            this.Level = level;
            this.Guid = guid;
            this.ParentGuid = parentGuid;
        }

        public SpaceMass(Polyline bottomOutline, List<double> levelHeights, SpaceType spaceType, int level, IHierarchyElement parent)
        {
            this.BottomOutline = bottomOutline.Clone();
            this.LevelHeights = levelHeights.ToList();
            this.SpaceType = spaceType;
            this.Level = level;
            this.Guid = Guid.NewGuid();
            // A null parent gives Guid.Empty, which HierarchyTools.ToGraph treats as a root with
            // no incoming edge.
            this.ParentGuid = (parent != null) ? parent.Guid : Guid.Empty;
        }

        public override string ToString()
        {
            return $"Space Mass {this.SpaceType}";
        }

        public bool ToleranceEquals(IComparableWithinTolerance another) 
        {
            // Null, or any object that is not a SpaceMass, gives false rather than throwing.
            var anotherSpaceMass = another as SpaceMass;
            return anotherSpaceMass != null && (this.ToleranceEquals(anotherSpaceMass));
        }

        /// <summary>
        /// Repeats the private ToleranceEquals checks except the own Guid, so a copy from
        /// Clone(true) still compares equal. The parent guid must still match. Heights are compared
        /// by index after the counts match, each within NumericalToleranceEquals.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(SpaceMass another) 
        {
            if (another.ParentGuid != this.ParentGuid) return false;
            if (another.SpaceType != this.SpaceType) return false;
            if (another.Level != this.Level) return false;

            if (another.LevelHeights.Count != this.LevelHeights.Count) return false;
            for (int i = 0; i < this.LevelHeights.Count; i++)
            {
                if (!another.LevelHeights[i].NumericalToleranceEquals(this.LevelHeights[i])) return false;
            }

            if (!another.BottomOutline.ToleranceEquals(this.BottomOutline)) return false;
            return true;
        }

        public static SpaceMass FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<SpaceMass>(jsonString);
        }

        public SpaceMass Clone(bool createNewGuid = false)
        {
            // Clone(true) gives the copy a new identity but keeps the same parent guid. The
            // heights list is passed directly because the constructor copies it with ToList.
            Guid guid = (createNewGuid) ? Guid.NewGuid() : this.Guid;
            return new SpaceMass(this.BottomOutline.Clone(), this.LevelHeights, this.SpaceType, this.Level, guid, this.ParentGuid);
        }

        public bool IsFlat()
        {
            // Exactly six types count as flats. Circulation, Core, NotFlat and any other value do
            // not. SpaceMassesGroup.GetFlatsArea relies on this test to pick flat masses.
            if (SpaceType == SpaceType.OtherFlat ||
                SpaceType == SpaceType.Flat0Bedroom ||
                SpaceType == SpaceType.Flat1Bedroom ||
                SpaceType == SpaceType.Flat2Bedrooms ||
                SpaceType == SpaceType.Flat3Bedrooms ||
                SpaceType == SpaceType.Flat4Bedrooms)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public System.Drawing.Color GetColorForSpaceType()
        {
            // Each known type maps to a ColorSettings colour.
            switch (this.SpaceType)
            {
                case SpaceType.OtherFlat: return ColorSettings.OtherFlatColor;
                case SpaceType.Flat0Bedroom: return ColorSettings.Flat0BedroomColor;
                case SpaceType.Flat1Bedroom: return ColorSettings.Flat1BedroomColor;
                case SpaceType.Flat2Bedrooms: return ColorSettings.Flat2BedroomsColor;
                case SpaceType.Flat3Bedrooms: return ColorSettings.Flat3BedroomsColor;
                case SpaceType.Flat4Bedrooms: return ColorSettings.Flat4BedroomsColor;
                case SpaceType.Circulation: return ColorSettings.CirculationColor;
                case SpaceType.Core: return ColorSettings.CoreColor;
                case SpaceType.NotFlat: return ColorSettings.NotFlat;
            }
            // A type with no case here throws. Adding a SpaceType value without a case makes
            // ToElement fail for masses of that type.
            throw new ArgumentException("Not recognized type to color by type");
        }

        public Dictionary<string, string> ToProperties()
        {
            // Stored values go under property keys and computed values (overall height, total
            // floor area) go under output keys. Numbers are formatted with ToStringReport.
            return new Dictionary<string, string>()
            {
                { this.ToClassAndPropertyKey(nameof(LevelHeights)), this.LevelHeights.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(Level)), this.Level.ToString() },
                { this.ToClassAndPropertyKey(nameof(SpaceType)), this.SpaceType.ToString() },
                { this.ToClassAndPropertyKey(nameof(ParentGuid)), this.ParentGuid.ToString() },
                { this.ToClassAndOutputKey(nameof(GetOverallHeight)), this.GetOverallHeight().ToStringReport() },
                { this.ToClassAndOutputKey(nameof(GetTotalFloorArea)), this.GetTotalFloorArea().ToStringReport() },
            };
        }

        public override Mesh ToRenderMesh()
        {
            // Extrudes the bottom outline upward by GetBottomToTopOutlineHeight into a capped
            // solid.
            return NextDesignerGeometry.Geometry.Mesh.ExtrudeAndCapPolyline(this.BottomOutline, this.GetBottomToTopOutlineHeight());
        }

        public Element ToElement()
        {
            // The element takes the render mesh, the type colour, the property dictionary, this
            // mass's guid, the runtime type name and the bottom outline as its only polyline.
            return new Element(this.ToRenderMesh(), this.GetColorForSpaceType(), this.ToProperties(), this.Guid, this.GetType().Name, new List<Polyline>() { this.BottomOutline });
        }

        public static bool ToleranceEquals(List<SpaceMass> a, List<SpaceMass> b) 
        {
            // Two null lists count as equal, and exactly one null does not. After that the lists
            // must have equal counts and match pair by pair in order, so the same masses in a
            // different order compare unequal.
            if (a == null)
            {
                if (b == null) return true;
                else return false;
            }
            if (b == null) return false;
            
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i])) return false;
            }
            return true;
        }

        private bool ToleranceEquals(SpaceMass another)
        {
            // This variant compares the own Guid first, so a copy made with Clone(true) is never
            // equal here.
            if (another.Guid != this.Guid) return false;
            if (another.ParentGuid != this.ParentGuid) return false;
            if (another.SpaceType != this.SpaceType) return false;
            if (another.Level != this.Level) return false;

            if (another.LevelHeights.Count != this.LevelHeights.Count) return false;
            for (int i = 0; i < this.LevelHeights.Count; i++)
            {
                if (!another.LevelHeights[i].NumericalToleranceEquals(this.LevelHeights[i])) return false;
            }

            if (!another.BottomOutline.ToleranceEquals(this.BottomOutline)) return false;
            return true;
        }
    }
}
