/*
 * Holds a drawable summary of one solution: building outlines and parcels as polylines, an origin
 * label, a result text, objective texts and a display flag.
 */
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Optimization.Elements
{
    public class SolutionPreview
    {
        /// <summary>
        /// Clone builds new lists, calling Clone on each polyline, and a new objectives array;
        /// strings are shared, which is harmless because they cannot be changed.
        /// </summary>
        public SolutionPreview Clone()    
        {
            return new SolutionPreview()
            {
                BuildingOutlines = BuildingOutlines.Select(x => x.Clone()).ToList(),
                Parcels = Parcels.Select(x => x.Clone()).ToList(),
                ChromosomeOrigin = ChromosomeOrigin,
                Result = Result,
                Objectives = Objectives.Select(x => x).ToArray(),
                Display = Display
            };

        }

        public List<Polyline> BuildingOutlines { get; set; } = new List<Polyline>();
        public List<Polyline> Parcels { get; set; } = new List<Polyline>();
        public string ChromosomeOrigin { get; set; } = String.Empty;
        public string Result { get; set; } = String.Empty;
        public string[] Objectives { get; set; } = new string[0];
        public bool Display { get; set; } = true;
    }
}
