/*
 * Declares an Advanced-mode angle in degrees with a default of 45. Together with the minimum pitch
 * default of 0, the default allowed pitch range is 0 to 45 degrees.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public class BuildingRoofPitchMaximumDeg : ParameterContinuous
    {
        public override double ValueDefault => 45.0;
        public override Unit Unit => Unit.Degrees;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the maximum pitch of a roof in degrees.";
        public override Guid Guid => new Guid("baca3288-21f7-49a3-82a1-a57f8da39094");
    }
}
