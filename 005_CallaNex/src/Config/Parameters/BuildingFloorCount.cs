/*
 * Declares a Basic-mode integer parameter whose value may vary between 3 and 5. The default of 5
 * equals the upper bound, so by default buildings take the tallest allowed floor count.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class BuildingFloorCount : ParameterDiscreteVariable
    {
        public override int LowerBoundDefault => 3;
        public override int UpperBoundDefault => 5;
        public override int ValueDefault => 5;
        public override Unit Unit => Unit.Count;
        public override UserMode Exposure => UserMode.Basic;
        public override string Description => "Number of floors of a building.";
        public override Guid Guid => new Guid("6e4a3659-e9d8-415d-b24e-098ddab146c2");
    }
}
