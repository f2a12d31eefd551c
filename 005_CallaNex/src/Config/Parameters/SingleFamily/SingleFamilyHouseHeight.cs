/*
 * Declares the height of a single family house: a fixed 6.5 m default with no bounds, at Basic
 * exposure.
 */
using System;

namespace CallaNex.Config.Parameters.SingleFamily
{
    public sealed class SingleFamilyHouseHeight : ParameterContinuous
    {
        public override double ValueDefault => 6.5d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "Defines the height of a single family house.";

        public override Guid Guid => new Guid("e15cfc1f-4b04-4f81-b80d-84ffb9103a8d");
    }
}
