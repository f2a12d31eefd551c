/*
 * A three-gene chromosome that encodes a point whose X, Y and Z coordinates each lie between 0 and
 * the matching coordinate of the maximum point. Evaluate builds the point from the genes and
 * stores its distance to the nearest target as the single objective to minimize. Evaluate also
 * blocks the calling thread for 200 ms, which slows every worker that evaluates one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using NextDesignerGeometry.Geometry;

namespace CallaNex.Optimization.Main.Experimental
{
    public class PointSolverChromosome_Async : ChromosomeBase
    {
        List<Point> _targets = new List<Point>();

        public Point Solution { get; private set; }

        public override bool IsValidSolution { get; set; }

        public override bool IsEvaluated { get; set; }

        private StringBuilder _reportBuilder = new StringBuilder();


        private int _initializationSeed;
        private Point _maxPoint;

        public PointSolverChromosome_Async(Point maxPoint, List<Point> target, int initializationSeed) : base(initializationSeed)
        {
            _maxPoint = maxPoint;
            this._targets = target;
            _initializationSeed = initializationSeed;


        }

        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            return (PointSolverChromosome_Async)base.Clone(true);
        }

        protected override Gene[] CreateGenes()
        {
            // The generator is seeded from the constructor seed, so two chromosomes built with the
            // same seed get the same gene setup.
            var rng = new OptimizationUtility(_initializationSeed);

            return new List<Gene>
            {
                new Gene("X", 0, _maxPoint.X, GeneType.Continuous, rng.NextRandomInteger()),
                new Gene("Y", 0, _maxPoint.Y, GeneType.Continuous, rng.NextRandomInteger()),
                new Gene("Z", 0, _maxPoint.Z, GeneType.Continuous, rng.NextRandomInteger())
            }.ToArray();
        }

        protected override Objective[] CreateObjectives()
        {
            return new List<Objective>
            {
                new Objective("Distance", 0)
            }.ToArray();
        }

        public override void Evaluate()
        {
            var candidatePoint = new Point(
                GeneByName("X").RealValue,
                GeneByName("Y").RealValue,
                GeneByName("Z").RealValue);

            Solution = candidatePoint;

            // At least one target is needed. For example, with targets (0,0,0) and (10,0,0), the
            // candidate (7,0,0) measures 7 and 3 and keeps 3.
            double dist = candidatePoint.GetDistanceTo(_targets[0]);
            for (int i = 1; i < _targets.Count; i++)
            {
                double cp = _targets[i].GetDistanceTo(candidatePoint);
                if (cp < dist)
                    dist = cp;
            }

            Objectives[0].Value = dist;

            Thread.Sleep(200);

            // Every evaluation that finishes marks the chromosome as valid, so the population only
            // rejects point chromosomes that were never evaluated.
            IsValidSolution = true;
            IsEvaluated = true;

            _reportBuilder = new StringBuilder();
        }
    }
}
