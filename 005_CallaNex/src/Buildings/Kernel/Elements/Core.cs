/*
 * Aggregates per-floor layouts into building-level figures and scales flat structures by floor
 * count. Levels holds floor count, level height and base level, plus a list of (floor index,
 * Layout) pairs. Its area, flat, parking and structure properties are recomputed from that list on
 * every read, summing across layouts except footprint, which takes the maximum. Unit sums the
 * Structure of each flat and multiplies it by its validated floor count.
 */
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Buildings.Kernel.Elements
{
    public class Levels
    {
        public double LevelZeroLevel;
        public double LevelCount;
        public double LevelHeigth;

        /// <summary>
        /// Item1 is the floor index that GetLayoutAtFloor matches against, and Item2 is that
        /// floor's layout.
        /// </summary>
        public List<Tuple<int, Layout>> Layouts = new List<Tuple<int, Layout>>();

        public double FootPrintArea
        {
            get
            {
                // Picks the layout with the largest footprint, so this is the maximum over floors,
                // not a sum. With no layouts the result is 0.
                var value = Layouts.OrderByDescending(x => x.Item2.FootPrintArea).FirstOrDefault()?.Item2.FootPrintArea ?? 0;
                return value;
            }
        }
        public double GrossArea { get;  }
        public double FlatArea
        {
            get
            {
                return _calclulateFlatArea();
            }
        }
        public double NoOfFlats
        {
            get
            {
                return _calclulateNoOfFlats();
            }
        }
        public double NoOfCores
        {
            get
            {
                return _calclulateNoOfCores();
            }
        }
        public Structure Structure
        {
            get
            {
                return GetStructure();
            }
        }
        public double StructurePrecision
        {
            get
            {
                return GetStructurePrecision();
            }
        }
        public double CirculationArea
        {
            get
            {
                // With no layouts, this and the other sums below return 0.
                return Layouts.Sum(x => x.Item2.CirculationArea);
            }
        }

        public double ParkingPlaces
        {
            get
            {
                return Layouts.Sum(x => x.Item2.ParkingPlaces);
            }
        }

        public double ParkingArea
        {
            get
            {
                return Layouts.Sum(x => x.Item2.ParkingArea);
            }
        }

        public List<double> Heigths = new List<double>();
        public double RoofThinckness = 1;

        /// <summary>
        /// Defaults to one level of height 3 at base level 0.
        /// </summary>
        public Levels()
        {
            LevelCount = 1;
            LevelHeigth = 3;
            LevelZeroLevel = 0;
        }

        public Levels(double levelCount, double levelHeigth)
        {
            LevelCount = levelCount;
            LevelHeigth = levelHeigth;
            LevelZeroLevel = 0;
        }

        public Levels(double levelCount, double levelHeigth, double levelZero)
        {
            LevelCount = levelCount;
            LevelHeigth = levelHeigth;
            LevelZeroLevel = levelZero;
        }

        public double GetTotalHeigth()
        {
            // For example, 4 levels of height 3 with the default roof thickness of 1 give 4 × 3 +
            // 1 = 13.
            return LevelCount * LevelHeigth + RoofThinckness;
        }

        public Layout GetLayoutAtFloor(int index)
        {
            // Single throws when no layout or more than one layout carries this floor index.
            return Layouts.Select(x => x).Where(y => y.Item1 == index).Single().Item2;
        }

        public void SetVarintChild()
        {
        }

        private double _calclulateFlatArea()
        {
            double result = 0;
            if (this.Layouts.Count > 0)
            {
                foreach (var item in this.Layouts)
                {
                    // Flats whose SpaceType is Circulation are excluded, so circulation space is
                    // not counted as flat area.
                    result = result + item.Item2.Flats.Where(flat => flat.SpaceType != NextDesignerElements.Enums.SpaceType.Circulation).Select(flat => flat.FlatArea).Sum();
                }
            }

            return result;
        }

        private double _calclulateNoOfFlats()
        {
            double result = 0;
            foreach (var item in Layouts)
            {
                // Counts every flat on every layout, including Circulation ones, unlike the flat
                // area above.
                result = result + item.Item2.Flats.Count();
            }

            return result;
        }

        private double _calclulateNoOfCores()
        {
            return 1;
        }

        public bool IsValid()
        {
            // Fails on the first invalid layout. An empty list counts as valid.
            foreach (var item in this.Layouts)
            {
                if (!item.Item2.IsValid())
                {
                    return false;
                }
            }

            return true;
        }

        public Structure GetStructure()
        {
            Structure structure = new Structure();
            foreach (var item in Layouts)
            {
                // Combines the floor structures with Structure's + operator, starting from a new
                // Structure.
                structure = structure + item.Item2.GetStructure();
            }

            return structure;
        }

        public double GetStructurePrecision()
        {
            // Plain mean over layouts. With no layouts this is 0.0 / 0, which gives NaN rather
            // than throwing.
            return Layouts.Sum(x => x.Item2.GetStructurePrecision()) / Layouts.Count();
        }
        public Levels Copy()
        {
            // The initializer repeats the constructor values, so all scalar fields match. Heigths
            // is the same list object as in the source.
            var result = new Levels(LevelCount, LevelHeigth) { Heigths = this.Heigths, LevelZeroLevel = this.LevelZeroLevel, LevelCount = this.LevelCount, LevelHeigth = this.LevelHeigth, RoofThinckness = this.RoofThinckness,
                Layouts = new List<Tuple<int, Layout>>(Layouts)
            };
            return result;
        }
    }

    public class Unit
    {
        /// <summary>
        /// Stays 0 until the setter runs, and the setter rejects zero or negative values.
        /// </summary>
        private int _numberOfFloors;
        public Structure Structure { get; set; }
        public int NumberOfFloors {
            get => _numberOfFloors;
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("Number of floors cannot be <= 0");
                }

                _numberOfFloors = value;
            }
         }

        public List<Flat> Flats { get; set; }

        public void CalculateStructureByFlats()
        {
            Structure result = new Structure();
            // Flats must be assigned before this call, since it is iterated directly.
            foreach (var flat in this.Flats)
            {
                result = result + flat.GetStructure();
            }

            // The per-floor total is multiplied by the floor count, so if NumberOfFloors was never
            // set the result is multiplied by 0.
            Structure = result * NumberOfFloors;
        }
    }
}
