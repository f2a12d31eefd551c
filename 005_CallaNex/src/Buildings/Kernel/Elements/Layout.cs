/*
 * Models one floor layout as polylines for flat divisions, circulation and cores, plus the Flat
 * objects whose figures it totals. The area, count and structure figures are always derived from
 * Flats on each read, so changes to that list show up at once. SetLevel builds a raised copy: it
 * shifts the division and circulation outlines upward and stamps each copied flat with the new
 * level and base level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Geometry;
using CallaNex.Buildings.Kernel.Interfaces;
using CallaNex.Solvers;
using NextDesignerElements;

namespace CallaNex.Buildings.Kernel.Elements
{
    public class Layout : IArea
    {
        /// <summary>
        /// Each of these totals adds the same-named value over Flats, so a layout with no flats
        /// reports zero for all of them.
        /// </summary>
        public double FootPrintArea
        {
            get => Flats.Sum(x => x.FootPrintArea);
        }
        public double GrossArea
        {
            get => Flats.Sum(x => x.GrossArea);
        }
        public double FlatArea
        {
            get => Flats.Sum(x => x.FlatArea);
        }
        public double NoOfFlats
        {
            get => Flats.Sum(x => x.NoOfFlats);
        }
        public double NoOfCores
        {
            get => Flats.Sum(x => x.NoOfCores);
        }
        public double ParkingPlaces
        {
            get => Flats.Sum(x => x.ParkingPlaces);
        }
        public double ParkingArea
        {
            get => Flats.Sum(x => x.ParkingArea);
        }
        public double CirculationArea
        {
            get => Flats.Sum(x => x.CirculationArea);
        }

        /// <summary>
        /// Both values are rebuilt from the flats on every read, not cached.
        /// </summary>
        public Structure Structure
        {
            get => GetStructure();
        }
        public double StructurePrecision
        {
            get => GetStructurePrecision();
        }

        public Polyline FlatRegion;
        public Vector Orientation;
        public List<Polyline> FaltDivisions = new List<Polyline>();
        public List<Polyline> Circulation = new List<Polyline>();       
        public List<Polyline> Cores = new List<Polyline>();
        public List<Flat> Flats = new List<Flat>();

        public Layout()
        {
            FaltDivisions = new List<Polyline>();
            Circulation = new List<Polyline>();
        }
        public Layout(List<Polyline> faltDivisions, List<Polyline> circulation, Vector orientation)
        {
            // Only divisions that pass Prototypes.IsValid with 0.1 are kept, while circulation is
            // stored as given; the four-argument constructor skips this check.
            FaltDivisions = faltDivisions.Where(x => Prototypes.IsValid(x, 0.1)).Select(x => x).ToList();
            Circulation = circulation;
            Orientation = orientation;
            Cores = new List<Polyline>();
        }
        public Layout(List<Polyline> faltDivisions, List<Polyline> circulation, List<Polyline> cores, Vector orientation)
        {
            FaltDivisions = faltDivisions;
            Circulation = circulation;
            Cores = cores;
            Orientation = orientation;
        }

        /// <summary>
        /// Copies the layout first so the source's flats are left untouched, then builds the result
        /// through the filtering constructor.
        /// </summary>
        public static Layout SetLevel(Layout layout, double level, double zeroLevel = 0)
        {
            Layout copy = layout.Copy();
            List<Polyline> newFD = new List<Polyline>();
            foreach (var item in copy.FaltDivisions)
                newFD.Add(item + new Vector(0, 0, 1) * level);
            List<Polyline> newCirc = new List<Polyline>();
            foreach (var item in copy.Circulation)
                newCirc.Add(item + new Vector(0, 0, 1) * level);
            Layout lay = new Layout(newFD, newCirc, layout.Orientation);
            foreach (var f in copy.Flats)
            {
                // Each flat is copied before its level is changed, so flats shared with the
                // original layout keep their own level values.
                var fCopy = f.Copy();
                fCopy.Level = level;
                fCopy.LeveLZero = zeroLevel;
                lay.Flats.Add(fCopy);
            }
            return lay;
        }
        public Structure GetStructure()
        {
            // Starts from an empty Structure and combines each flat's structure into it with the +
            // operator.
            Structure str = new Structure();
            foreach (var f in Flats)
                str += f.GetStructure();
            return str;
        }

        public bool IsValid()
        {          
            // Stops at the first invalid flat; a layout with no flats counts as valid.
            foreach (var f in Flats)           
                if (!f.IsValid())
                    return false;           
            return true;
        }
        public double GetStructurePrecision()
        {
           // Averages the flats' precision values; with no flats this divides zero by zero and
           // gives NaN.
           return Flats.Sum(x => x.GetStructurePrecision()) / Flats.Count();
        }

        public Layout Copy()
        {
            // The new layout shares the division and circulation lists; Flats is a new list that
            // still refers to the same Flat objects.
            return new Layout
            {
                FaltDivisions = this.FaltDivisions, 
                Circulation = this.Circulation,
                FlatRegion = this.FlatRegion,
                Orientation = this.Orientation,
                Flats = new List<Flat>(this.Flats),
            };
        }       
    }   
}
