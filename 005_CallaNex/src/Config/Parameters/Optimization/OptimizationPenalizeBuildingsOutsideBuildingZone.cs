/*
 * Declares an on/off switch, on by default at Expert exposure. It makes the fitness count building
 * parts outside allowed areas as a loss rather than a gain.
 */
using System;
using System.Linq;

namespace CallaNex.Config.Parameters.Optimization
{
    public class OptimizationPenalizeBuildingsOutsideBuildingZone : ParameterSwitch
    {
        public override bool ValueDefault => true;     
        public override Unit Unit => Unit.Toggle;
        public override UserMode Exposure => UserMode.Expert;

        public override string Description => "Adds another coefficient to fitness function: building parts outside allowed areas is subtracted from usable area rather than added.";

        public override Guid Guid => new Guid("70569e4f-de4e-4009-a609-51e2bf405d14");
    }
}
