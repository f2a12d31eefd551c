/*
 * Declares an Advanced-mode fixed height in meters with a default of 3.0, the same as the top
 * floor height default.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class BuildingGroundFloorHeight : ParameterContinuous
    {
        public override double ValueDefault => 3.0;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Height of the ground floor.";
        public override Guid Guid => new Guid("18bd5827-fe4c-42cc-9bba-bfd3406d7766");
    }
}
