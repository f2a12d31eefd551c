/*
 * A test chromosome that places one point per island polygon and scores how well the points land
 * inside the islands and spread across them. Each island owns two continuous genes, which
 * CreateObjectives maps into the joint bounding box of all islands. CreateObjectives also builds
 * one distance objective per point plus a final crowding objective. Evaluate then fills those
 * objectives, so it needs the points and objectives made by CreateObjectives first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerElements.Extensions;
using CallaNex.Optimization.Elements;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;

namespace CallaNex.Optimization.Test
{
    public class PointsOnIslandsChromosome : ChromosomeBase
    {
        /// <summary>
        /// Transient 
        /// </summary>
        public List<Point> Points { get; private set; }

        /// <summary>
        /// Start 
        /// </summary>
        private List<Polyline> _islands = new List<Polyline>();

        public PointsOnIslandsChromosome(List<Polyline> islands, int initializationSeed) : base(initializationSeed)
        {
            _islands = islands.Select(p => p.Clone()).ToList();
            Points = new List<Point>();
            ResetGenesAndEvaluation();
        }

        public override bool IsEvaluated { get; set; }

        public override bool IsValidSolution { get; set; }

        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            // Copies both lists into new list instances for the clone, so it can replace or add
            // entries without changing this chromosome's lists.
            var clone = (PointsOnIslandsChromosome)base.Clone(true);
            clone._islands = new List<Polyline>(_islands);
            clone.Points = new List<Point>(Points);
            return clone;
        }

        protected override Gene[] CreateGenes()
        {
            // Each call builds a new generator from InitializationSeed. Genes alternate X and Y,
            // so island i uses genes 2i and 2i+1, each bounded by 0 and 1.
            var generator = new OptimizationUtility(InitializationSeed);
            var genes = new List<Gene>();
            for (int i = 0; i < _islands.Count; i++)
            {
                genes.Add(new Gene("X" + i, 0, 1, Enums.GeneType.Continuous, generator.NextRandomInteger()));
                genes.Add(new Gene("Y" + i, 0, 1, Enums.GeneType.Continuous, generator.NextRandomInteger()));
            }

            return genes.ToArray();
        }
        
        protected override Objective[] CreateObjectives()
        {
            if (_islands.Count < 1)
            {
                return new Objective[0];
            }
            
            Points = new List<Point>();
            // Points are placed within the box enclosing all islands, not within each island. A
            // point may therefore land outside every island, or inside an island other than its
            // own.
            var bounds = Interval3D.Connect(_islands.Select(outline => outline.ToInterval3D()).ToList());
            
            for (int i = 0; i < _islands.Count; i++)
            {
                double posX = bounds.IntervalX.InterpolateLinearlyForParameter(Genes[i * 2].RealValue);
                double posY = bounds.IntervalY.InterpolateLinearlyForParameter(Genes[i * 2 + 1].RealValue);
                Points.Add(new Point(posX, posY, 0));
            }
            
            var objectives = new List<Objective>();
            for (int i = 0; i < Points.Count; i++)
            {
                objectives.Add(new Objective("Distance" + i, 0));
            }

            // The crowding objective sits last, at index Points.Count, where Evaluate writes it.
            objectives.Add(new Objective("Crowding", 0));
            return objectives.ToArray();
        }
        
        public override void Evaluate()
        {
            //Minimize total distance to islands
            double totalDistance = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                var point = Points[i];
                //Find the closest island
                double min = _islands[0].GetDistanceTo(point);
                for (int j = 1; j < _islands.Count; j++)
                {
                    double d = _islands[j].GetDistanceTo(point);
                    if (d < min)
                    {
                        min = d;
                    }
                }

                bool penalize = false;
                foreach (var island in _islands)
                {
                    // The loop stops at the first island that contains the point, so only a point
                    // outside every island is flagged.
                    penalize = point.WhereIsOn(island) != WherePointOnPolyline.Inside;
                    if (!penalize)
                    {
                        break;
                    }
                }

                // The nearest-island distance is stored negated when the point lies outside every
                // island.
                double penalty = min;
                if (penalize)
                {
                    penalty *= -1; //Penalize our solution if we are outside the island
                }

                Objectives[i].Value = penalty;
                totalDistance += penalty;
            }

            // For three points: two inside one island add 1 + 2, and the one outside leaves total
            // at 1, which adds 1, giving 4. Three points outside every island give 1 + 2 + 3 = 6.
            double crowdingPenalty = 0;
            int total = Points.Count;
            foreach (var island in _islands)
            {
                int inIslandCount = 0;
                foreach (var point in Points)
                {
                    if (point.WhereIsOn(island) == WherePointOnPolyline.Inside)
                    {
                        // The counter is per island. Each further contained point adds 1, then
                        // 2, and so on, and total is reduced for every one.
                        crowdingPenalty += ++inIslandCount; //penalty is related to index of position
                        total--;
                    }
                }
            }

           
            // A point inside two overlapping islands lowers total twice, so Math.Max keeps the
            // range count from going negative.
            crowdingPenalty += Enumerable.Range(1, Math.Max(0, total)).Sum(); //Sum rest of total of values from N to 1
            Objectives[Points.Count].Value = crowdingPenalty;
        }
    }
}
