/*
 * Keeps flat-layout settings used across the kernel behind a shared Instance: the target structure
 * ratio, corridor sampling and circulation width. GetWidth combines two other singletons. The
 * single- or double-sided dimension ranges give the allowed widths, and FlatGoalArea gives the
 * target area for the same flat type.
 */
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Buildings.Kernel.Goals;
using NextDesignerGeometry.Extensions;
using System;
using System.Collections.Generic;
using NextDesignerElements;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerElements.Enums;

namespace CallaNex.Buildings.Kernel.Goals
{
    public class FlatGoals
    {
		public FlatGoalArea MinimumAreas
		{
			get { return _minimumAreas; }
			set { _minimumAreas = value; }
		}

        public StructureRatio StructureRatioTarget
        {
            get { return _structureRatioTarget; }
            set { _structureRatioTarget = value; }
        }

        public Structure StructureCurrent
        {
            get { return _structureCurrent; }
            set { _structureCurrent = value; }
        }

        public bool CheckFlatDimensionsRequiements
        {
            get { return _checkFlatDimensionsRequiements; }
            set { _checkFlatDimensionsRequiements = value; }
        }

        public double CorridorSampling
        {
            get { return _corridorSampling; }
            set { _corridorSampling = value; }
        }

        public double CircualtionWidth
        {
            get { return _circualtionWidth; }
            set { _circualtionWidth = value; }
        }

        public static FlatGoals Instance
        {
            get
            {
                return _instance;
            }
        }

        static FlatGoals()
        {
        }

        private static readonly FlatGoals _instance = new FlatGoals();

        private FlatGoalArea _minimumAreas;

        private StructureRatio _structureRatioTarget;
        private Structure _structureCurrent;
        private bool _checkFlatDimensionsRequiements;
        private double _corridorSampling = 0.3;
        private double _circualtionWidth = 2;
        public FlatGoals()
        {
            SetDefault();
        }

        public FlatGoals(List<double> pars)
        {
            SetDefault();
        }

        public FlatGoals(StructureRatio StructureRequiements)
        {
            SetDefault();
            // The target is written to the shared Instance, not to the object being built, which
            // keeps the ratio set by SetDefault.
            Instance.StructureRatioTarget = StructureRequiements;


        }

  
        /// <summary>
        /// A NaN number leaves the property unchanged; a zero is stored first and then throws.
        /// </summary>
        private void ValueCheck(double number, ref double property)
        {
            if (!double.IsNaN(number))
            {
                property = number;
            }

            if (number == 0)
            {
                throw new System.ArgumentException("Parameter can't be 0");
            }
        }

        public double GetWidth(SpaceType SpaceType, double depth, bool isOneSide)
        {
			Interval2D constraint = isOneSide ? FlatGoalsSingleSided.Instance.GetByType(SpaceType) : FlatGoalsDoubleSided.Instance.GetByType(SpaceType);
			Interval1D goal = FlatGoalArea.Instance.GetByType(SpaceType);

            // Tries widths from the start of the X range in steps of 1 until width × depth lands
            // in the area goal. For double-sided Flat2Bedrooms, X is 5.5–8 and the goal is 55–75.
            // At depth 5 the areas 27.5, 32.5 and 37.5 miss, and width reaches 8.5 as steps runs
            // out.
            double width = constraint.IntervalX.Start;
            double steps = constraint.IntervalX.GetLength();
            while (steps > 0)
            {
                double area = width * depth;
                bool isFounded = goal.DoesContain(area);
                if (isFounded)
                    break;
                else
                {
                    if (width >= constraint.IntervalX.End)
                    {
                        width = constraint.IntervalX.End;
                        break;
                    }
                    else
                    {
                        width += 1;
                        steps -= 1;
                    }
                }
            }
            // Caps a width that stepped past the end of the range when steps ran out before the
            // End check; in the 8.5 case this returns 8.
            return Math.Min(width, constraint.IntervalX.End);
        }

        private void SetDefault()
        {
            // MinimumAreas is not set here, so it stays null until assigned. The five ratio shares
            // sum to 1.0.
            StructureRatioTarget = new StructureRatio(0.30, 0.50, 0.20, 0, 0);
            CheckFlatDimensionsRequiements = false;
            CorridorSampling = 0.3;
        }
    }
}
