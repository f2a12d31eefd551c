/*
 * Pairs a geometry element with a layer name so that imported objects can be compared within
 * tolerance, layer included. The interface method accepts only other DxfGeometryObject instances
 * and hands them to the private typed overload. The static list overload applies that check item
 * by item.
 */
using System;
using System.Collections.Generic;
using NextDesignerGeometry.Interfaces;

namespace NextDesignerImportExport.Wrappers
{
    public class DxfGeometryObject : IComparableWithinTolerance
    {
        public IGeometryElement GeometryElement { get; set; }
        public string LayerName { get; set; }

        public DxfGeometryObject(IGeometryElement geometryElement, string layerName)
        {
            GeometryElement = geometryElement;
            LayerName = layerName;
        }

        public override string ToString()
        {
            return "DxfGeometryObject with " + GeometryElement.GetType().Name + " and layer name " + LayerName;
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (another is DxfGeometryObject dxfGeometryObject)
            {
                // This call resolves to the private overload, whose parameter type is more
                // specific, so the method does not call itself.
                return ToleranceEquals(dxfGeometryObject);
            }
            return false;
        }

        /// <summary>
        /// The lists must match in length and in order; the same objects in a different order
        /// compare unequal.
        /// </summary>
        public static bool ToleranceEquals(List<DxfGeometryObject> a, List<DxfGeometryObject> b)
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

        private bool ToleranceEquals(DxfGeometryObject another)
        {
            // Layer names must match exactly, with a case-sensitive ordinal comparison.
            if (LayerName != another.LayerName)
            {
                return false;
            }

            if (!GeometryElement.ToleranceEquals(another.GeometryElement))
            {
                return false;
            }

            return true;
        }
    }
}
