/*
 * Models a zone kept out of the design, made of a boundary polyline, its own Guid and a parent
 * Guid, and given a fixed name and red colour by both constructors. Instances come from the JSON
 * constructor, the parent-based constructor, GetDefault or FromJson, and Clone reuses the JSON
 * constructor with either the same or a fresh Guid. Equality compares the boundary within
 * geometric tolerance and the Guids, name and colour exactly, with or without the zone's own Guid.
 * ToElement packages the boundary and a short property dictionary into an Element.
 */
using Newtonsoft.Json;
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NextDesignerElements
{
    /// <summary>
    /// Excluded zone class
    /// </summary>
    public class ExcludedZone : Zone, IComparableWithinTolerance, IProperties, IElementConvertable, ICloneElementWithGuidOrWithout<ExcludedZone>
    {
        /// <summary>
        /// Intended for deserialization
        /// </summary>
        /// <param name="boundary"></param>
        /// <param name="guid"></param>
        /// <param name="parentGuid"></param>
        [JsonConstructor]
        public ExcludedZone(Polyline boundary, Guid guid, Guid parentGuid)
        {
            // Stores the result of Boundary.Clone rather than the caller's reference, the same as
            // the other constructor.
            Boundary = boundary.Clone();
            Guid = guid;
            ParentGuid = parentGuid;
            Name = "Excluded Zone";
            Color = Color.Red;
        }

        public ExcludedZone(Polyline boundary, IHierarchyElement parent)
        {
            Boundary = boundary.Clone();
            Guid = Guid.NewGuid();
            // A null parent leaves the parent as Guid.Empty, the value GetDefault also uses for a
            // zone with no parent.
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
            Name = "Excluded Zone";
            Color = Color.Red;
        }

        /// <summary>
        /// Create a clone of this object
        /// </summary>
        /// <returns></returns>
        public ExcludedZone Clone(bool createNewGuid = false)
        {
            // With createNewGuid false the clone keeps this Guid, so the private ToleranceEquals
            // still matches it; with true only ToleranceEqualsWithoutGuid will.
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;
            return new ExcludedZone(Boundary, guid, ParentGuid);
        }

        /// <summary>
        /// Default excluded zone
        /// </summary>
        /// <returns></returns>
        public static ExcludedZone GetDefault()
        {
            var boundary = Polyline.FromJson(
                @"{""Points"":[{""X"":100.13150809222134,""Y"":-5.5479749297956005,""Z"":0.0},{""X"":74.852377495903056,""Y"":-14.91612332733348,""Z"":0.0},{""X"":90.819268369697966,""Y"":-50.768783372361213,""Z"":0.0},{""X"":115.40379627561197,""Y"":-41.377799110254273,""Z"":0.0},{""X"":123.73262968315976,""Y"":-84.472955688717775,""Z"":0.0},{""X"":86.2794465352199,""Y"":-88.2488896844443,""Z"":0.0},{""X"":82.577406766125932,""Y"":-85.888968017534353,""Z"":0.0},{""X"":42.80104304489214,""Y"":9.6165524970274419,""Z"":0.0},{""X"":81.473234098695684,""Y"":24.382680220878683,""Z"":0.0},{""X"":99.698949003010057,""Y"":-4.5365466587245464,""Z"":0.0},{""X"":100.13150809222134,""Y"":-5.5479749297956005,""Z"":0.0}]}");

            // The default zone gets a fresh Guid and no parent, while its name and colour come
            // from the constructor.
            return new ExcludedZone(boundary, Guid.NewGuid(), Guid.Empty);
        }

        /// <summary>
        /// Default excluded zone
        /// </summary>
        /// <returns></returns>
        public static ExcludedZone GetDefault(Polyline polyline)
        {
            var building = GetDefault();
            // The given polyline replaces the default boundary directly, with no Clone call as the
            // constructors make.
            building.Boundary = polyline;
            return building;
        }

        /// <summary>
        /// FromJson
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static ExcludedZone FromJson(string jsonString)
        {
            // The JSON must carry boundary, guid and parentGuid values for the JsonConstructor to
            // receive them.
            var result = JsonConvert.DeserializeObject<ExcludedZone>(jsonString);
            return result;
        }

        /// <summary>
        /// Tolerance Equality
        /// </summary>
        /// <param name="another"></param>
        /// <returns></returns>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Any other type, including null, gives false; for an ExcludedZone the private
            // overload also requires equal Guids.
            return another is ExcludedZone otherP && ToleranceEquals(otherP);
        }

        /// <summary>
        /// Excludes Checking Guid
        /// </summary>
        /// <param name="another"></param>
        /// <returns></returns>
        public bool ToleranceEqualsWithoutGuid(ExcludedZone another)
        {
            // The same checks as the private ToleranceEquals except the zone's own Guid, so a
            // clone made with a new Guid still matches.
            return another.Boundary.ToleranceEquals(this.Boundary)
                   && another.ParentGuid == this.ParentGuid
                   && another.ParentGuid == this.ParentGuid
                   && another.Name == this.Name
                   && another.Color == this.Color;
        }

        #region IProperties
        /// <summary>
        /// Gets a collection of properties
        /// </summary>
        /// <returns>A dictionary of string values accessed by string keys</returns>
        public Dictionary<string, string> ToProperties()
        {
            // Only the name and the two Guids are reported; the boundary and colour are not
            // included.
            var result = new Dictionary<string, string>
                {
                    { this.ToClassAndPropertyKey(nameof(Name)), this.Name },
                    { this.ToClassAndPropertyKey(nameof(Guid)), this.Guid.ToString() },
                    { this.ToClassAndPropertyKey(nameof(ParentGuid)), this.ParentGuid.ToString() }
                };
            return result;
        }
        #endregion

        #region To Element

        public Element ToElement()
        {
            // Unlike BuildingZone.ToElement, which triangulates its boundary by ear clipping, the
            // boundary polyline itself is passed as geometry.
            return new Element(
                 geometry: Boundary,
                color: this.Color, properties: this.ToProperties(),
                guid: this.Guid, name: this.GetType().Name,
                polylinesRepresentation: new List<Polyline> { this.Boundary });
        }

        #endregion

        #region Json

        public static bool ToleranceEquals(List<ExcludedZone> a, List<ExcludedZone> b)
        {
            // Two null lists count as equal, and a null list never equals a non-null one.
            if (a == null)
            {
                if (b == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            if (b == null)
            {
                return false;
            }
            if (a.Count != b.Count)
            {
                return false;
            }
            // Zones are matched by index through the Guid-checking comparison, so reordered lists
            // or clones with new Guids are unequal.
            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private bool ToleranceEquals(ExcludedZone another)
        {
            return another.Boundary.ToleranceEquals(this.Boundary)
                   && another.Guid == this.Guid
                   && another.ParentGuid == this.ParentGuid
                   && another.ParentGuid == this.ParentGuid
                   && another.Name == this.Name
                   && another.Color == this.Color;
        }

        #endregion

    }
}
