/*
 * Declares an Advanced-mode integer count with a default of 16, which caps the number of solutions
 * shown, a sixth of the default first population of 96.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class OptimizationDisplayCount : ParameterDiscrete
    {
        public override int ValueDefault => 16;
        public override Unit Unit => Unit.Count;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the maximum number of displayed solutions.";
        public override Guid Guid => new Guid("20bb8640-3da5-4a18-9032-6a729f4a7a05");
    }
}
