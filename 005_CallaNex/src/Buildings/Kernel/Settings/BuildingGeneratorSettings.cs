using System;
using NextDesignerMathematics.GraphTheory;
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Buildings.Kernel.Elements;
using NextDesignerAnalysis.Interfaces;
using CallaNex.Solvers;

namespace CallaNex.Buildings.Kernel.Settings
{
    /// <summary>
    /// Default planning dimensions shared through one static instance. Any constructor call writes
    /// through to that shared instance.
    /// </summary>
    public class BuildingGeneratorSettings
    {
        #region Fields
        /// <summary>
        /// Instance of building generator settings. This object will be used over all the solution.
        /// </summary>
        private static readonly BuildingGeneratorSettings _instance = new BuildingGeneratorSettings();

        /// <summary>
        /// Lock 
        /// </summary>
        public static object SetInstanceSettingsLock = new object();

        /// <summary>
        /// Analysis for mass evaluation
        /// </summary>
        IAnalysis _dayligthSettings;

        /// <summary>
        /// Offset of the segment in north-south axis
        /// </summary>
        private double _segmentOffsetNS;

        /// <summary>
        /// Offset of the segment in west-east axis
        /// </summary>
        private double _segmentOffsetWE;

        /// <summary>
        /// Offset modifier for segment - not used
        /// </summary>
        private double _cornerOffestModifierWE;

        /// <summary>
        /// Minimal width of a core
        /// </summary>
        private double _coreWidth;

        /// <summary>
        /// Minimal depth of a core
        /// </summary>
        private double _coreDepth;

        /// <summary>
        /// Width of a corridor
        /// </summary>
        private double _corridorWidth;

        /// <summary>
        /// Minimal width of the segment (not used, by the offset is used)
        /// </summary>
        private double _segmentMinWidth;

        /// <summary>
        /// Minimal usable width of a flat
        /// </summary>
        private double _flatMinWidth;

        /// <summary>
        /// Angle of a corner flat
        /// </summary>
        private double _cornerAngle;

        /// <summary>
        /// Z level of the first level of the building
        /// </summary>
        private double _levelInitial;

        /// <summary>
        /// Chamfer corners of the building
        /// </summary>
        private bool _chamferCorners;
        #endregion

        #region Properties
        /// <summary>
        /// Instance
        /// </summary>
        public static BuildingGeneratorSettings Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Building mass height analysis
        /// </summary>
        public IAnalysis DaylightSettings
        {
            get { return _dayligthSettings; }
            set { _dayligthSettings = value; }
        }

        /// <summary>
        /// Offset of segment in north-south axis
        /// </summary>
        public double SegmentOffsetNS
        {
            get { return _segmentOffsetNS; }
            set { ValueCheck(value, ref _segmentOffsetNS); }
        }

        /// <summary>
        /// Offset fo segment in west-east axis
        /// </summary>
        public double SegmentOffsetWE
        {
            get { return _segmentOffsetWE; }
            set { ValueCheck(value, ref _segmentOffsetWE); }
        }

        /// <summary>
        /// Corner offset modifier for segment - not used
        /// </summary>
        public double CornerOffestModifierWE
        {
            get { return _cornerOffestModifierWE; }
            private set { ValueCheck(value, ref _cornerOffestModifierWE); }
        }

        /// <summary>
        /// Minimal core width
        /// </summary>
        public double CoreWidth
        {
            get { return _coreWidth; }
            private set { ValueCheck(value, ref _coreWidth); }
        }

        /// <summary>
        /// Minimal core depth
        /// </summary>
        public double CoreDepth
        {
            get { return _coreDepth; }
            private set { ValueCheck(value, ref _coreDepth); }
        }

        /// <summary>
        /// Width of the corridor
        /// </summary>
        public double CorridorWidth
        {
            get { return _corridorWidth; }
            private set { ValueCheck(value, ref _corridorWidth); }
        }

        /// <summary>
        /// Minimal width of the segment - not used
        /// </summary>
        public double SegmentMinWidth
        {
            get { return _segmentMinWidth; }
            private set { ValueCheck(value, ref _segmentMinWidth); }
        }

        /// <summary>
        /// Minimal usable width of the flat
        /// </summary>
        public double FlatMinWidth
        {
            get { return _flatMinWidth; }
            private set { ValueCheck(value, ref _flatMinWidth); }
        }

        /// <summary>
        /// Angle of the corner
        /// </summary>
        public double CornerAngle
        {
            get { return _cornerAngle; }
            private set { ValueCheck(value, ref _cornerAngle); }
        }

        /// <summary>
        /// Z level of the first level
        /// </summary>
        public double LevelInitial
        {
            get { return _levelInitial; }
            private set { ValueCheck(value, ref _levelInitial); }
        }

        /// <summary>
        /// Chamfer corners of the building
        /// </summary>
        public bool ChamferCorners
        {
            get { return _chamferCorners; }
            set { _chamferCorners = value; }
        }
        #endregion

        #region constructors
        public BuildingGeneratorSettings()
        {
            // Running SetDefault in the constructor also sets up the static instance itself,
            // because the _instance field initializer calls this constructor.
            SetDefault();
        }

        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <remarks>
        /// Updates static settings
        /// </remarks>
        /// <param name="nSDist">North-south difference between segments - not used</param>
        /// <param name="wEDist">West-east difference between segments - not used</param>
        /// <param name="nSOff">South-north offset of segments - obsolete</param>
        /// <param name="wEOff">East-west offset of segments - obsolete</param>
        /// <param name="minAngle">Not used</param>
        /// <param name="maxAngle">Not used</param>
        /// <param name="segmentMinWidth">Minimal width of the segment</param>
        /// <param name="coreWidth">Width of the core</param>
        /// <param name="coreDepth">Depth of the core</param>
        /// <param name="towerMaxLength">Not used</param>
        /// <param name="towerOffset">Not used</param>
        /// <param name="cornerAngle">Angle of the corner</param>
        /// <param name="levelHeigthInitial">Not used</param>
        /// <param name="levelNumberInitial">Not used</param>
        /// <param name="levelInitial">Z of the first level</param>
        /// <param name="endFlatWindthInitial">Not used</param>
        /// <param name="endSunFlatWidthInitial">Not used</param>
        /// <param name="parkingRatioPerFlat">Not used</param>
        /// <param name="parkingAreaPerFlat">Not used</param>
        public BuildingGeneratorSettings(double nSDist, double wEDist, double nSOff, double wEOff, double minAngle,
            double maxAngle, double segmentMinWidth, double coreWidth, double coreDepth, double towerMaxLength,
            double towerOffset, double cornerAngle, double levelHeigthInitial, int levelNumberInitial, double levelInitial, 
            double endFlatWindthInitial, double endSunFlatWidthInitial, double parkingRatioPerFlat, double parkingAreaPerFlat)
        {
            // SetDefault resets this new object, not _instance. Only the five values below reach
            // the shared instance, and any other changes to it made earlier stay in place.
            SetDefault();

            // NaN arguments are skipped by ValueCheck, so the instance keeps its previous value
            // for those.
            _instance.CoreWidth = coreWidth;
            _instance.CoreDepth = coreDepth;
            _instance.SegmentMinWidth = segmentMinWidth;
            _instance.CornerAngle = cornerAngle;
            _instance.LevelInitial = levelInitial;
        }
        #endregion

        #region helpers
        /// <summary>
        /// Checks if passed value isn't zero. Throws exception in inappropriate value and assigns property.
        /// </summary>
        /// <param name="number">Value to check</param>
        /// <param name="property">Reference to assign new value</param>
        private void ValueCheck(int number, ref int property)
        {
            // Zero is rejected for int settings; no double setting uses this overload.
            if(number == 0)
            {
                throw new ArgumentException("Parameter can't be 0");
            }

            property = number;
        }

        /// <summary>
        /// Checks if passed double value isn't NaN. Ignores NaN, otherwise assigns property.
        /// </summary>
        /// <param name="number">Value to check</param>
        /// <param name="property">Reference to assign new value</param>
        private void ValueCheck(double number, ref double property)
        {
            // NaN means leave as it is, so callers can pass NaN to keep the current value. Zero,
            // negative and infinite values are accepted.
            if (Double.IsNaN(number))
            {
                return;
            }
            else
            {
                property = number;
            }
        }

        /// <summary>
        /// Sets defaults
        /// </summary>
        private void SetDefault()
        {
            // The daylight analysis is built with fixed coordinates; the meaning of its remaining
            // arguments is defined by AnalysisFactory.
            DaylightSettings = AnalysisFactory.GetPL23(52.232327, 21.008587, 0, false, 15);
            LevelInitial = 0;
            // The values below are in the model's length units, except CornerAngle, which is an
            // angle value.
            SegmentOffsetNS = 17;
            SegmentOffsetWE = 13.5;
            CornerOffestModifierWE = 0;
            CoreWidth = 5;
            CoreDepth = 6;
            CorridorWidth = 2;
            SegmentMinWidth = 13;
            FlatMinWidth = 4;
            CornerAngle = 0.45;
            ChamferCorners = true;
        }
        #endregion
    }
}
