/*
 * Declares the length of a single family house: a fixed 10 m default with no bounds, at Basic
 * exposure. With the 10 m width default, the footprint is 100 m².
 */
using System;

namespace CallaNex.Config.Parameters.SingleFamily
{
    public sealed class SingleFamilyHouseLength : ParameterContinuous
    {
        public override double ValueDefault => 10d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "Defines the length of a single family house.";

        public override Guid Guid => new Guid("d4206519-5734-4971-b86f-906a50e05947");
    }
}
