/*
 * Declares an internal settings class that has no members, fields or methods.
 */
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;

namespace CallaNex.Settings.BuildingRailSolverSettings
{
    internal class SolveByLinearSegmentsSettings
    {
    }
}
