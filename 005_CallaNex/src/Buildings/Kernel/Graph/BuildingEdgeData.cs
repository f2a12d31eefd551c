/*
 * Holds the settings of one building edge (segment type, offset, level count and height,
 * circulation, region) and the flats placed on it, and rolls up the flats' areas, counts and
 * structure by summing over Flats on every read. Copy duplicates the settings but shares the flat
 * list, and ToString lists the settings as text.
 */
using NextDesignerElements;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CallaNex.Buildings.Kernel.Graph
{
    public class BuildingEdgeData
    {

        #region * Properties & private member

        public SegmentType SegmentType;

        public double Offset;

        public bool? OffsetBothSides = true;

        public int? LevelsNumber;

        public double LevelHeight;

        public double Level;

        public bool HasVerticalCirculation;

        public SegmentRegion SegmentRegion;

        public List<Flat> Flats = new List<Flat>();

        /// <summary>
        /// These totals are recomputed from Flats each time they are read, so they follow changes
        /// to the list and are 0 when it is empty.
        /// </summary>
        public double FootPrintArea { get { return Flats.Sum(x => x.FootPrintArea); } }

        public double GrossArea { get { return Flats.Sum(x => x.GrossArea); } }

        public double FlatArea { get { return Flats.Sum(x => x.FlatArea); } }

        public double NoOfFlats { get { return Flats.Sum(x => x.NoOfFlats); } }

        public double NoOfCores { get { return Flats.Sum(x => x.NoOfCores); } }

        public Structure Structure { get { return GetStructure(); } }

        public double StructurePrecision { get { return GetStructurePrecision(); } }

        public double CirculationArea { get { return Flats.Sum(x => x.CirculationArea); } }

        #endregion

        #region * Compute & get methodes
        /// <summary>
        /// Starts from default(Structure) and folds in each flat's structure with the + operator of
        /// Structure; with no flats it returns that default.
        /// </summary>
        public Structure GetStructure()
        {
            Structure structure = default(Structure);

            foreach (var flat in Flats)
            {
                structure += flat.GetStructure();
            }

            return structure;
        }

        /// <summary>
        /// Mean of the flats' precisions: for three flats with 0.9, 0.8 and 0.7 it gives 2.4 / 3 =
        /// 0.8; with no flats it is 0.0 / 0, which is NaN.
        /// </summary>
        public double GetStructurePrecision()
        {
            double str = Flats.Sum(x => x.GetStructurePrecision());

            int count = Flats.Count();

            return str / count;
        }
        #endregion

        #region * Copy constructor

        public static BuildingEdgeData Copy(BuildingEdgeData data)
        {
            // The copy gets the same Flats list object, not a new one, so adding or removing flats
            // on either edge shows in both.
            var copyData = new BuildingEdgeData()
            {
                SegmentType = data.SegmentType,
                LevelsNumber = data.LevelsNumber,
                LevelHeight = data.LevelHeight,
                Level = data.Level,
                Offset = data.Offset,
                OffsetBothSides = data.OffsetBothSides,
                HasVerticalCirculation = data.HasVerticalCirculation,
                SegmentRegion = data.SegmentRegion,
                Flats = data.Flats
            };

            return copyData;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Edge Data");
            sb.Append(" | ");

            sb.Append(SegmentType.ToString());
            sb.Append(" | ");

            sb.Append(Offset.ToString());
            sb.Append(" | ");

            sb.Append(OffsetBothSides.ToString());
            sb.Append(" | ");

            sb.Append(LevelsNumber.ToString());
            sb.Append(" | ");

            sb.Append(LevelHeight.ToString());
            sb.Append(" | ");

            sb.Append(Level.ToString());
            sb.Append(" | ");

            sb.Append(HasVerticalCirculation.ToString());
            sb.Append(" | ");

            // The null-conditional keeps a missing region from throwing; it then appends nothing,
            // as a null LevelsNumber does above.
            sb.Append(SegmentRegion?.ToString());
            sb.Append(" | ");

            return sb.ToString();
        }

        #endregion
    }
}
