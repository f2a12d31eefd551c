/*
 * Declares an Advanced-mode fixed height in meters with a default of 1.0. The class is not sealed,
 * unlike the ground and top floor height parameters.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public class BuildingKneeWallHeight : ParameterContinuous
    {
        public override double ValueDefault => 1.0;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Height of the top floor extension that imitates having a roof.";
        public override Guid Guid => new Guid("401e30ee-28b6-4386-9257-af9c563c3b56");
    }
}
