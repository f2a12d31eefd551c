/*
 * Holds the physical design as five independent lists (parcels, building rails, building axes,
 * building masses and space masses) and keeps every GUID across all of them unique by re-checking
 * the whole model in each list setter. The same five lists are walked in one fixed order, skipping
 * any that are null, to build scene elements, the hierarchy graph and the GUID check. The
 * notification methods look up parents and children through HierarchyTools with this model as
 * context. They report axes and building masses whose geometry intersects their parcel's boundary,
 * and building masses without a circulation space.
 */
using Newtonsoft.Json;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.GraphTheory;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements
{
    /// <summary>
    /// A model which contains all the elements of the physical design of the project -> Parcels, Building Rails, Building Axes, Building Masses and Space masses.
    /// </summary>
    public class PhysicalModel : IComparableWithinTolerance, IHierarchyGraph, IJsonConvertable, IElementSceneConvertable, IElementNotifications, IClone<PhysicalModel>
    {

        /// <summary>
        /// Backing field read by ToElements and so by the GUID check; null is allowed and treated
        /// as an empty category throughout this class.
        /// </summary>
        private List<Parcel> _parcels;
        /// <summary>
        /// Null lists are written out as explicit nulls when serialized.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public List<Parcel> Parcels
        {
            get { return _parcels; }
            set
            {
                // The new list is stored before the check because AreAllGuidsUnique sees the lists
                // only through ToElements; checking first would test the previous list. When the
                // check fails, the exception is thrown after the assignment.
                _parcels = value;

                // The check spans all five categories, so a parcel and a space mass sharing a GUID
                // are rejected too. During JSON deserialization each setter runs in turn, so each
                // check sees only the lists set so far.
                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in PhysicalModel should be unique");
                }
            }
        }

        private List<BuildingRail> _buildingRails;
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public List<BuildingRail> BuildingRails
        {
            get { return _buildingRails; }
            set
            {
                _buildingRails = value;

                // Same whole-model check as Parcels, run after storing the rails.
                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in PhysicalModel should be unique");
                }
            }
        }

        private List<BuildingAxis> _buildingAxes;
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public List<BuildingAxis> BuildingAxes
        {
            get { return _buildingAxes; }
            set
            {
                _buildingAxes = value;

                // Same whole-model check, run after storing the axes.
                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in PhysicalModel should be unique");
                }
            }
        }

        private List<BuildingMass> _buildingMasses;
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public List<BuildingMass> BuildingMasses
        {
            get { return _buildingMasses; }
            set
            {
                _buildingMasses = value;

                // Same whole-model check, run after storing the building masses.
                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in PhysicalModel should be unique");
                }
            }
        }

        private List<SpaceMass> _spaceMasses;
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public List<SpaceMass> SpaceMasses
        {
            get { return _spaceMasses; }
            set
            {
                _spaceMasses = value;

                // Same whole-model check, run after storing the space masses.
                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in PhysicalModel should be unique");
                }
            }
        }


        /// <summary>
        /// Each element is cloned with Clone(false) and null lists stay null through the ?.
        /// operator. Every assignment reruns the GUID check over the lists assigned so far, in the
        /// order parcels to space masses.
        /// </summary>
        public PhysicalModel Clone()
        {
            PhysicalModel model = new PhysicalModel();
            model.Parcels = this.Parcels?.Select(x => x.Clone(false)).ToList();
            model.BuildingRails = this.BuildingRails?.Select(x => x.Clone(false)).ToList();
            model.BuildingAxes = this.BuildingAxes?.Select(x => x.Clone(false)).ToList();
            model.BuildingMasses = this.BuildingMasses?.Select(x => x.Clone(false)).ToList();
            model.SpaceMasses = this.SpaceMasses?.Select(x => x.Clone(false)).ToList();

            return model;
        }

        public override string ToString()
        {
            return "Physical Model";
        }

        /// <summary>
        /// FromJson restores the lists through the property setters, so JSON text whose elements
        /// share a GUID makes deserialization fail.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static PhysicalModel FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<PhysicalModel>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // A null or any non-PhysicalModel argument yields false, because the is pattern fails
            // for both.
            if (!(another is PhysicalModel anotherPhysicalModel)) return false;

            return ToleranceEquals(anotherPhysicalModel);
        }

        /// <summary>
        /// Converts category by category in the fixed order parcels, rails, axes, building masses,
        /// space masses. A null list adds nothing, so a freshly constructed model yields an empty
        /// list.
        /// </summary>
        public List<NextDesignerGeometry.Extensions.Element> ToElements()
        {
            var elements = new List<NextDesignerGeometry.Extensions.Element>();

            if (Parcels != null)
            {
                foreach (var parcel in Parcels)
                {
                    elements.Add(parcel.ToElement());
                }
            } 

            if (BuildingRails != null)
            {
                foreach (var buildingRail in BuildingRails)
                {
                    elements.Add(buildingRail.ToElement());
                }
            }

            if (BuildingAxes != null)
            {
                foreach (var buildingAxis in BuildingAxes)
                {
                    elements.Add(buildingAxis.ToElement());
                }
            }

            if (BuildingMasses != null)
            {
                foreach (var buildingMass in BuildingMasses)
                {
                    elements.Add(buildingMass.ToElement());
                }
            }

            if (SpaceMasses != null)
            {
                foreach (var spaceMass in SpaceMasses)
                {
                    elements.Add(spaceMass.ToElement());
                }
            }

            return elements;
        }

        public NextDesignerGeometry.Extensions.ElementScene ToElementScene()
        {
            var elements = ToElements();

            // The scene is built from a fresh conversion on every call.
            return new NextDesignerGeometry.Extensions.ElementScene(elements);
        }

        /// <summary>
        /// Returns the element objects themselves, not converted copies, in the same category order
        /// as ToElements.
        /// </summary>
        public List<IHierarchyElement> ToHierarchyElements()
        {
            var hierarchyElements = new List<IHierarchyElement>();

            if (Parcels != null)
            {
                hierarchyElements.AddRange(Parcels);
            }

            if (BuildingRails != null)
            {
                hierarchyElements.AddRange(BuildingRails);
            }

            if (BuildingAxes != null)
            {
                hierarchyElements.AddRange(BuildingAxes);
            }

            if (BuildingMasses != null)
            {
                hierarchyElements.AddRange(BuildingMasses);
            }

            if (SpaceMasses != null)
            {
                hierarchyElements.AddRange(SpaceMasses);
            }

            return hierarchyElements;
        }

        public Graph<IHierarchyElement, object> ToHierarchyGraph()
        {
            var hierarchyElements = ToHierarchyElements();

            // The graph is built from the combined element list of all five categories.
            return HierarchyTools.ToGraph(hierarchyElements);
        }

        /// <summary>
        /// typesToIgnore must not be null, since Contains is called on it; pass an empty set to run
        /// all three checks. Results are grouped by check: axis-parcel intersections first, then
        /// masses lacking circulation, then mass-parcel intersections.
        /// </summary>
        public List<ElementNotification> ToElementNotifications(HashSet<Enums.ElementNotificationType> typesToIgnore)
        {
            var notifications = new List<ElementNotification>();

            if (!typesToIgnore.Contains(Enums.ElementNotificationType.BuildingAxisIntersectionWithParcel))
            {
                notifications.AddRange(CreateNotificationsForBuildingAxesIntersectingWithTheirParcel());
            }

            if (!typesToIgnore.Contains(Enums.ElementNotificationType.NoCirculation))
            {
                notifications.AddRange(CreateNotificationsForBuildingMassesWithoutCirculation());
            }

            if (!typesToIgnore.Contains(Enums.ElementNotificationType.BuildingMassIntersectionWithParcel))
            {
                notifications.AddRange(CreateNotificationsForBuildingMassesIntersectingWithTheirParcel());
            }

            return notifications;
        }

        /// <summary>
        /// For each building mass, finds its Parcel ancestors through HierarchyTools with this
        /// model as context and tests only the first one. A mass with no parcel ancestor is
        /// skipped, not reported.
        /// </summary>
        public List<ElementNotification> CreateNotificationsForBuildingMassesIntersectingWithTheirParcel()
        {
            var notifications = new List<ElementNotification>();

            if (BuildingMasses != null)
            {
                foreach (var buildingMass in BuildingMasses)
                {
                    var parcels = HierarchyTools.GetAllParents<Parcel>(buildingMass, this);

                    if (parcels.Count > 0)
                    {
                        var parcel = parcels[0];

                        // The bottom outline is converted with To2D before being intersected with
                        // the parcel boundary. A true return from TryIntersect adds exactly one
                        // notification for the mass, however many intersection records were found.
                        if (TryIntersect.PolylinePolyline(buildingMass.BottomOutline.To2D(), parcel.Boundary, out List<CurveIntersectionRecord> result))
                        {
                            notifications.Add(new ElementNotification(buildingMass, Enums.ElementNotificationType.BuildingMassIntersectionWithParcel));
                        }
                    }
                }
            }

            return notifications;
        }

        /// <summary>
        /// Same pattern as the building-mass check, but the axis Shape is passed directly as the
        /// first polyline. Axes without a Parcel ancestor are skipped.
        /// </summary>
        public List<ElementNotification> CreateNotificationsForBuildingAxesIntersectingWithTheirParcel()
        {
            var notifications = new List<ElementNotification>();

            if (BuildingAxes != null)
            {
                foreach (var buildingAxis in BuildingAxes)
                {
                    var parcels = HierarchyTools.GetAllParents<Parcel>(buildingAxis, this);

                    if (parcels.Count > 0)
                    {
                        var parcel = parcels[0];

                        if (TryIntersect.PolylinePolyline(buildingAxis.Shape, parcel.Boundary, out List<CurveIntersectionRecord> result))
                        {
                            notifications.Add(new ElementNotification(buildingAxis, Enums.ElementNotificationType.BuildingAxisIntersectionWithParcel));
                        }
                    }
                }
            }

            return notifications;
        }

        /// <summary>
        /// A building mass is flagged when none of the SpaceMass children returned by
        /// GetAllChildren has SpaceType Circulation. A mass with no space masses at all is
        /// therefore flagged as well.
        /// </summary>
        public List<ElementNotification> CreateNotificationsForBuildingMassesWithoutCirculation()
        {
            var notifications=new List<ElementNotification>();

            if (BuildingMasses != null)
            {
                foreach (var buildingMass in BuildingMasses)
                {
                    if (HierarchyTools.GetAllChildren<SpaceMass>(buildingMass, this).Where(x => x.SpaceType == Enums.SpaceType.Circulation).ToList().Count == 0)
                    {
                        notifications.Add(new ElementNotification(buildingMass, Enums.ElementNotificationType.NoCirculation));
                    }
                }
            }

            return notifications;
        }

        /// <summary>
        /// Compares the categories in order using each element type's static list comparison and
        /// stops at the first mismatch.
        /// </summary>
        private bool ToleranceEquals(PhysicalModel another)
        {
            if (!Parcel.ToleranceEquals(Parcels, another.Parcels)) return false;

            if (!BuildingRail.ToleranceEquals(BuildingRails, another.BuildingRails)) return false;

            if (!BuildingAxis.ToleranceEquals(BuildingAxes, another.BuildingAxes)) return false;

            if (!BuildingMass.ToleranceEquals(BuildingMasses, another.BuildingMasses)) return false;

            if (!SpaceMass.ToleranceEquals(SpaceMasses, another.SpaceMasses)) return false;

            return true;
        }

        private bool AreAllGuidsUnique()
        {
            // Converts the whole model to Elements only to read their GUIDs; duplicates collapse
            // in the HashSet. Example: GUIDs A, B, A give a list count of 3 and a set count of 2,
            // so the result is false. A model with every list null gives 0 and 0 and passes.
            var allGuids = ToElements().Select(x => x.Guid).ToList();
            var allGuidsHashSet = new HashSet<Guid>(allGuids);

            return allGuids.Count == allGuidsHashSet.Count;
        }

    }
}
