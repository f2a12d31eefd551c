using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics;
using NextDesignerMathematics.Data;
using Clipper1 = ClipperLib.Clipper;
using NextDesignerElements;
using Newtonsoft.Json.Linq;

namespace CallaNex.Solvers.Houses
{
    /// <summary>
    /// Container for all houses generation results including parcels, streets, and 3D models
    /// </summary>
    public class HousesGeneratedContents
    {
        /// <summary>
        /// Final BuiltupArea surfaces after all transformations
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Parcel> BuiltUpAreas { get; set; }

        /// <summary>
        /// Final parcel surfaces after all transformations
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Parcel> Parcels { get; set; }

        /// <summary>
        /// Final street network (internal/access roads) after all transformations
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Polyline> Streets { get; set; }

        /// <summary>
        /// House outlines (2D footprints) for each parcel
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Polyline> HousesOutlines { get; set; }

        /// <summary>
        /// 3D extruded house models (one per house)
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Mesh> Houses3D { get; set; }

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public HousesGeneratedContents()
        {
            // Every list starts empty, so callers can add to or enumerate the results without a
            // null check.
            BuiltUpAreas = new List<Parcel>();
            Parcels = new List<Parcel>();
            Streets = new List<Polyline>();
            HousesOutlines = new List<Polyline>();
            Houses3D = new List<Mesh>();
        }

        /// <summary>
        /// Copy constructor with deep cloning
        /// </summary>
        /// <param name="other">Object to copy</param>
        public HousesGeneratedContents(HousesGeneratedContents other)
        {
            // A null source gives an empty container instead of throwing, which lets Clone be used
            // on partly built results.
            if (other != null)
            {
                // Each item is cloned and null entries are dropped, so the copy can hold fewer
                // items than the source. A null source list becomes an empty list.
                BuiltUpAreas = other.BuiltUpAreas?.Select(p => p?.Clone()).Where(p => p != null).ToList()
                    ?? new List<Parcel>();

                Parcels = other.Parcels?.Select(p => p?.Clone()).Where(p => p != null).ToList()
                    ?? new List<Parcel>();

                // Streets are cloned one by one so that editing the copy's geometry leaves the
                // original untouched.
                Streets = other.Streets?.Select(s => s?.Clone()).Where(s => s != null).ToList()
                    ?? new List<Polyline>();

                HousesOutlines = other.HousesOutlines?.Select(h => h?.Clone()).Where(h => h != null).ToList()
                    ?? new List<Polyline>();

                // Meshes are filtered for nulls like the other lists, so their indexes in the copy
                // may no longer line up with HousesOutlines.
                Houses3D = other.Houses3D?.Select(h => h?.Clone()).Where(h => h != null).ToList()
                    ?? new List<Mesh>();
            }
            else
            {
                BuiltUpAreas = new List<Parcel>();
                Parcels = new List<Parcel>();
                Streets = new List<Polyline>();
                HousesOutlines = new List<Polyline>();
                Houses3D = new List<Mesh>();
            }
        }

        #endregion

        /// <summary>
        /// Create a complete copy of this generated contents
        /// </summary>
        /// <returns>Deep clone of this object</returns>
        public HousesGeneratedContents Clone()
        {
            return new HousesGeneratedContents(this);
        }

        /// <summary>
        /// Add a house at a specific location with given parameters
        /// </summary>
        /// <param name="outline">House footprint outline</param>
        /// <param name="height">House height in meters</param>
        public void AddHouse(Polyline outline, double height)
        {
            // A footprint needs at least three points to enclose an area. A null outline is
            // reported with the same message.
            if (outline == null || outline.Points.Count < 3)
            {
                throw new ArgumentException("Outline must have at least 3 points", nameof(outline));
            }

            // A zero or negative height would give a flat or inverted extrusion, so only strictly
            // positive heights are accepted.
            if (height <= 0)
            {
                throw new ArgumentException("Height must be greater than zero", nameof(height));
            }

            // The stored outline is a clone, so later edits to the caller's polyline do not change
            // the saved footprint.
            HousesOutlines.Add(outline.Clone());

            // The mesh is extruded from the outline as passed. Houses added only through this
            // method keep outline i paired with mesh i.
            var mesh = Mesh.ExtrudeAndCapPolyline(outline, height);
            Houses3D.Add(mesh);
        }

        /// <summary>
        /// Convert to list of Elements for rendering
        /// </summary>
        /// <returns>List of elements representing all generated contents</returns>
        public List<Element> ToRenderElements()
        {
            // Elements are added in a fixed order: built-up areas, parcels, streets, outlines and
            // then 3D models. Consumers that rely on position depend on this order.
            var elements = new List<Element>();

            if (BuiltUpAreas != null)
            {
                // Built-up areas and parcels are rendered from their boundary mesh and carry their
                // own properties. The boundary is also attached as the element outline.
                elements.AddRange(BuiltUpAreas.Select(p =>
                    new Element(p.Boundary.ToRenderMesh(), null, p.ToProperties(), null, "BuiltUpArea",
                        new List<Polyline> { p.Boundary })));
            }

            if (Parcels != null)
            {
                elements.AddRange(Parcels.Select(p =>
                    new Element(p.Boundary.ToRenderMesh(), null, p.ToProperties(), null, "Parcel",
                        new List<Polyline> { p.Boundary })));
            }

            if (Streets != null)
            {
                foreach (var street in Streets)
                {
                    // Streets carry no properties. They are tagged "InternalStreet" so they can be
                    // told apart from the access roads.
                    elements.Add(new Element(street.ToRenderMesh(), null, null, null, "InternalStreet",
                        new List<Polyline> { street }));
                }
            }

            if (HousesOutlines != null)
            {
                foreach (var outline in HousesOutlines)
                {
                    elements.Add(new Element(outline.ToRenderMesh(), null, null, null, "HouseOutline",
                        new List<Polyline> { outline }));
                }
            }

            if (Houses3D != null)
            {
                foreach (var house in Houses3D)
                {
                    // The 3D models are already meshes, so they are passed through without
                    // conversion.
                    elements.Add(new Element(house, "HouseModel"));
                }
            }

            return elements;
        }

        /// <summary>
        /// Convert to list of Elements for serialization
        /// </summary>
        /// <returns>List of elements representing all generated contents</returns>
        public List<Element> ToElements()
        {
            // Unlike the render version, this one keeps the raw polylines and lets each parcel
            // build its own element. It uses the same category names and the same order.
            var elements = new List<Element>();

            if (BuiltUpAreas != null)
            {
                elements.AddRange(BuiltUpAreas.Select(p => p.ToElement()));
            }

            if (Parcels != null)
            {
                elements.AddRange(Parcels.Select(p => p.ToElement()));
            }

            if (Streets != null)
            {
                foreach (var street in Streets)
                {
                    elements.Add(new Element(street, "InternalStreet"));
                }
            }

            if (HousesOutlines != null)
            {
                foreach (var outline in HousesOutlines)
                {
                    elements.Add(new Element(outline, "HouseOutline"));
                }
            }

            if (Houses3D != null)
            {
                foreach (var house in Houses3D)
                {
                    elements.Add(new Element(house, "HouseModel"));
                }
            }

            return elements;
        }

        /// <summary>
        /// Exports all generated contents as a JSON string
        /// </summary>
        /// <returns>JSON string representation of this object</returns>
        /// <exception cref="Exception">If serialization fails</exception>
        public string ToJson()
        {
            var jsonString = JsonConvert.SerializeObject(this);
            return jsonString;
        }

        /// <summary>
        /// Imports a Solution from JSON string
        /// </summary>
        /// <param name="jsonString">Valid JSON string representing a Solution object</param>
        /// <returns>Deserialized Solution object</returns>
        /// <exception cref="Exception">If deserialization fails</exception>
        public static Solution FromJson(string jsonString)
        {
            // Parsing into a JObject first rejects any input whose top level is not a JSON object,
            // such as an array, before typed deserialization runs.
            JObject.Parse(jsonString);
            // The result type is Solution, not this container.
            var res = JsonConvert.DeserializeObject<Solution>(jsonString);
            return res;
        }
    }
}
