/*
 * Declares an Advanced-mode fixed height in meters with a default of 3.0, matching the ground
 * floor height default.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class BuildingTopFloorHeight : ParameterContinuous
    {
        public override double ValueDefault => 3.0;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Height of the top floor.";
        public override Guid Guid => new Guid("c929e4da-d882-47f5-b056-9c4e3022afba");
    }
}
