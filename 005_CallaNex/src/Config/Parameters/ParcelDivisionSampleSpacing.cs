/*
 * Declares the sample spacing used when searching for a cut that halves a parcel, as a fixed-value
 * parameter at ND_Developer exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ParcelDivisionSampleSpacing : ParameterContinuous
    {

        /// <summary>
        /// Unlike the variable parameters, it declares no bounds, only a 2 m default. Halving it to
        /// 1 m doubles the samples per metre.
        /// </summary>
        public override double ValueDefault => 2.0d;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.ND_Developer;

        public override string Description => "Defines the distance between samples generated during the attempts to split a parcel into equal halves.\r\n" +
                                             "Lower values result in more precise division at the cost of computation time.";
        public override Guid Guid => new Guid("d5de99e0-3ddc-49bd-933b-a64348edb5a9");
    }
}
