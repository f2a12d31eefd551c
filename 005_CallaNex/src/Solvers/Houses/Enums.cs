/*
 * Defines flag values for house-zone validation problems, each a distinct power of two so that
 * several can be combined, and a helper that prints any such combination in a compact form.
 */
using System;

namespace CallaNex.Solvers.Houses
{
    [Flags]
    public enum ValidationExceptionType
    {
        None = 0,
        NullZoneOutline = 1,
        NullRailLines = 2,
        NullVertex = 4,
        ZoneOutlineIntersecting = 8,
        ZoneOutlineTooSmall = 16,
        VertexInsideZoneOutline = 32,
        NullHouse = 64,
        InvalidHouseOutline = 128,
        InvalidHouseDirections = 256,
        HouseOutlineIntersectingObstacles = 512,
        HouseOutlineNotInsideZone = 1024,
    }

    public static partial class Extensions
    {
        /// <summary>
        /// Enum.ToString lists set flags as "A, B" and commas become bars, so NullZoneOutline
        /// combined with NullVertex prints "{NullZoneOutline| NullVertex}" and None prints "{-}".
        /// </summary>
        public static string ToDebugString(this ValidationExceptionType exception)
        {
            var str = exception.ToString();

            if (str == "None")
            {
                str = "-";
            }
            else
            {
                str = str.Replace(",", "|");
            }

            return $"{{{str}}}";
        }
    }
}
