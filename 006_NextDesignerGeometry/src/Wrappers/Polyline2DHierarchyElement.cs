using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;

namespace NextDesignerGeometry.Wrappers
{
    /// <summary>
    /// Non persistent polylines, containing parent guid, polyline guid, and polyline area value.
    /// 
    /// This is an element of PolylineHierarchy
    /// </summary>
    public class Polyline2DHierarchyElement : IJsonConvertable, IComparableWithinTolerance
    {
        /// <summary>
        /// Gets the parent polyline from building
        /// </summary>
        public Polyline Polyline { get; }

        /// <summary>
        /// Getes the building polyline guid 
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Root parent is Guid.Empty
        /// </summary>
        public Guid ParentGuid { get; private set; }

        /// <summary>
        /// Area of polyline. If Polyline is open, the area is 0.
        /// </summary>
        public double Area { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="polyline">Should be on XY plane</param>
        /// <param name="guid"></param>
        public Polyline2DHierarchyElement(Polyline polyline, Guid guid)
        {
            // The polyline is flattened to 2D before the area is measured, so Area reflects the XY
            // projection.
            Polyline = polyline.To2D();
            Guid = guid;
            Area = 0;
            // Open polylines keep an area of 0, so they never become parents in UpdateParentGuids.
            if (Polyline.IsClosed())
            {
                Area = Polyline.CalculateArea();
            }
            ParentGuid = Guid.Empty;
        }

        [JsonConstructor]
        public Polyline2DHierarchyElement(Polyline polyline, Guid guid, Guid parentGuid)
        {
            Polyline = polyline.To2D();
            Guid = guid;
            Area = 0;
            if (Polyline.IsClosed())
            {
                Area = Polyline.CalculateArea();
            }
            ParentGuid = parentGuid;
        }

        #region Methods

        public override string ToString()
        {
            return "Polyline2DHierarchyElement " + Guid.ToString();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Polyline2DHierarchyElement FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Polyline2DHierarchyElement>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (another is Polyline2DHierarchyElement anotherElement)
            {
                return ToleranceEquals(anotherElement);
            }
            return false;
        }

        public static bool ToleranceEquals(List<Polyline2DHierarchyElement> a, List<Polyline2DHierarchyElement> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }
            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static void UpdateParentGuids(List<Polyline2DHierarchyElement> input)
        {
            // Largest area goes first, so each outline is tested only against outlines at least as
            // large as itself.
            var sortedByAreaQueue = new Queue<Polyline2DHierarchyElement>(input.OrderByDescending(a => a.Area));
            UpdateParentGuids(sortedByAreaQueue);
        }

        /// <summary>
        /// Iterates over whole queue - Queue should bee sorted by area - descending.
        /// 
        /// First parent element is dequeued - if the area is higher than tolerance (common or non-casual closed planar polyline)
        /// 
        /// Remaining elements in Queue are checked - and if parent is inside parent than it's parentGuid is set to parent.Guid
        /// 
        /// The parent element is removed from parents queue
        /// 
        /// To next iteration are transferred child element with updated parentGuid - and queue of children.
        /// </summary>
        /// <param name="sortedByAreaQueue"></param>
        private static void UpdateParentGuids(Queue<Polyline2DHierarchyElement> sortedByAreaQueue)
        {
            // Each dequeued outline claims every later outline inside it; a later and smaller
            // containing outline overwrites ParentGuid, so each element ends with its smallest
            // enclosing parent.
            while (sortedByAreaQueue.Count != 0)
            {
                Polyline2DHierarchyElement outer = sortedByAreaQueue.Dequeue();
                var queue = new Queue<Polyline2DHierarchyElement>();
                // Open or degenerate outlines at or below Tolerance are skipped as parents but can
                // still be children.
                if (outer.Area > Settings.Tolerance)
                {
                    foreach (Polyline2DHierarchyElement polyline in sortedByAreaQueue)
                    {
                        // PolylineOffsetHierarchy (0.1) is passed as the containment tolerance for
                        // the inside test.
                        if (polyline.Polyline.IsInsideOnXY(outer.Polyline,Settings.PolylineOffsetHierarchy))
                        {
                            polyline.ParentGuid = outer.Guid;
                            queue.Enqueue(polyline);
                        }
                    }

                    // The recursive pass over the children re-parents nested outlines; every
                    // element is enqueued for each ancestor it lies in, so deep nesting repeats
                    // work.
                    UpdateParentGuids(queue);
                }
            }
        }

        private bool ToleranceEquals(Polyline2DHierarchyElement another)
        {
            // Guids and ParentGuid must match exactly; only Area and the polyline use tolerance.
            if (Guid != another.Guid)
            {
                return false;
            }
            if (ParentGuid != another.ParentGuid)
            {
                return false;
            }
            // Comparing Area is implied by comparing the polyline and only gives an early exit.
            if(!Area.NumericalToleranceEquals(another.Area))
            {
                return false;
            }
            if (!Polyline.ToleranceEquals(another.Polyline))
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
