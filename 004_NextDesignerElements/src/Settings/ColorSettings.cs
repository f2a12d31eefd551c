/*
 * Shared drawing palette in which every entry is a public static, non-readonly Color field, so
 * assigning one changes the colour for all code that reads it afterwards, for example
 * Terrain.ToElement reading TerrainColor.
 */
using System.Drawing;

namespace NextDesignerElements.Settings
{
    public static class ColorSettings
    {
        /// <summary>
        /// ColorTranslator.FromHtml turns each "#RRGGBB" string into an opaque colour;
        /// OtherFlatColor, AnalyticElementColor and ResultConclusionUnknown share this same value.
        /// </summary>
        public static Color OtherFlatColor = ColorTranslator.FromHtml("#D3D3D5");
        /// <summary>
        /// The flat colours get darker step by step as the bedroom count rises from 0 to 4.
        /// </summary>
        public static Color Flat0BedroomColor = ColorTranslator.FromHtml("#899EA2");
        public static Color Flat1BedroomColor = ColorTranslator.FromHtml("#648085");
        public static Color Flat2BedroomsColor = ColorTranslator.FromHtml("#3F6369");
        public static Color Flat3BedroomsColor = ColorTranslator.FromHtml("#18474E");
        public static Color Flat4BedroomsColor = ColorTranslator.FromHtml("#0a464f");
        public static Color CirculationColor = ColorTranslator.FromHtml("#ebb343");
        public static Color CoreColor = ColorTranslator.FromHtml("#CB8F16");
        public static Color NotFlat = Color.Gray;
        public static Color ParcelColor = Color.Green;
        public static Color BuildingRailColor = Color.Black;
        public static Color BuildingAxisColor = Color.Blue;
        /// <summary>
        /// An alpha of 100 out of 255 makes terrain a semi-transparent light grey, so elements
        /// under it can still be seen.
        /// </summary>
        public static Color TerrainColor = Color.FromArgb(100, 200, 200, 200);
        public static Color SymbolColor = Color.White;
        public static Color NeighbourSampleColor = Color.Black;
        public static Color SurroundingsColor = ColorTranslator.FromHtml("#dcdcda");
        public static Color SampleColor = ColorTranslator.FromHtml("#28282A");
        public static Color AnalyticElementColor = ColorTranslator.FromHtml("#D3D3D5");
        public static Color AnalyticElementNotObstacleColor = ColorTranslator.FromHtml("#3F3F3F");
        public static Color ObstructionColor = Color.White;
        public static Color BuildingMassColor = Color.White;
        public static Color BuildingLineColor = Color.Black;
        public static Color BuildingZoneColor = ColorTranslator.FromHtml("#ededee");
        public static Color CheckZoneColor = Color.DarkGray;
        /// <summary>
        /// Accepted results reuse the same value as CoreColor.
        /// </summary>
        public static Color ResultConclusionAccepted = ColorTranslator.FromHtml("#CB8F16");
        public static Color ResultConclusionRejected = ColorTranslator.FromHtml("#67676C");
        public static Color ResultConclusionUnknown = ColorTranslator.FromHtml("#D3D3D5");
    }
}
