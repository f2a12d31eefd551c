/*
 * Declares an Advanced-mode angle in degrees with a default of 0, the lower end of the default 0
 * to 45 pitch range.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public class BuildingRoofPitchMinimumDeg : ParameterContinuous
    {
        public override double ValueDefault => 0.0;
        public override Unit Unit => Unit.Degrees;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the minimum pitch of a roof in degrees.";
        public override Guid Guid => new Guid("426c8a62-b9fc-4d62-8697-272b042c0f7a");
    }
}
