using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Determines if the number of rows and columns in parcel grid generation should guarantee to put the center of the grid in the centre of the plot.
    /// </summary>
    public class ParcelGridCenterMiddleCell : ParameterSwitch
    {
        /// <summary>
        /// True keeps the middle cell centered even for even row or column counts. The description
        /// says this gives a continuous fitness landscape together with the grid shift.
        /// </summary>
        public override bool ValueDefault { get { return true; } }
        public override Unit Unit { get { return Unit.Toggle; } }
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        public override string Description { get { return "If true, the the middle cell will always be centered on the plot, even if the number of rows or columns is even. (new approach)\r\n" +
                "Put simple: true setting in combination with grid shift seems to be more correct because it results in continuous fitness landscape formed by grid size and rotation."; } }
        public override Guid Guid { get { return new Guid("d240380d-2a1d-4d77-85c2-9c9e79629e3e"); } }
    }
}
