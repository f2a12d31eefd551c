/*
 * Declares the width of a single family house: a fixed 10 m default with no bounds, at Basic
 * exposure. This is 15 m narrower than the default plot width of 25 m.
 */
using System;

namespace CallaNex.Config.Parameters.SingleFamily
{
    public sealed class SingleFamilyHouseWidth : ParameterContinuous
    {
        public override double ValueDefault => 10d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "Defines the width of a single family house.";

        public override Guid Guid => new Guid("2fe3c762-3cba-4e29-a9a0-ddd03c7c5d68");
    }
}
