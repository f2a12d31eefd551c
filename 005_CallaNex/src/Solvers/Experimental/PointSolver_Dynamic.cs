/*
 * Runs a population-based point search and lets callers start it, stop it and read its results. It
 * keeps a maximum point and a list of targets, builds a chromosome prototype from them, and feeds
 * that prototype with the settings into a dynamic async population. Seeds for both come from a
 * random utility that is rebuilt from its stored seed on every Reset. Results are the Solution of
 * each chromosome the population reports as ready.
 */
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Main.Experimental;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Solvers.Experimental
{
    public class PointSolver_Dynamic
    {
        private Point _maxPoint;
        private List<Point> _targets;

        public bool IsRunning { get; private set; }

        private OptimizationUtility _utility;
        public OptimizationSettings OptimizationSettings { get; set; } = new OptimizationSettings();
        private PointSolverChromosome_Async _prototype;
        private PointDynamicPopulationAsync<PointSolverChromosome_Async> _population;

        public PointSolver_Dynamic(Point maxPoint, List<Point> targets)
        {
            _maxPoint = maxPoint;
            _targets = targets;
            // With no seed given, the random utility starts from seed 0.
            _utility = new OptimizationUtility(0);
            Reset();
        }
        public PointSolver_Dynamic(Point maxPoint, List<Point> targets, int seed)
        {
            _maxPoint = maxPoint;
            _targets = targets;
            _utility = new OptimizationUtility(seed);
            Reset();
        }

        public PointSolver_Dynamic(Point maxPoint, List<Point> targets, int seed, OptimizationSettings optimizationSettings)
        {
            _maxPoint = maxPoint;
            _targets = targets;
            _utility = new OptimizationUtility(seed);
            OptimizationSettings = optimizationSettings.CloneOptimizationSettings();
            Reset();
        }

        /// <summary>
        /// Stops the current population first, then replaces it, so the old run is not left going
        /// after its reference is dropped.
        /// </summary>
        public void Reset()
        {
            if (_population != null)
            {
                _population.Stop();
            }
            IsRunning = false;
            // Rebuilding from the stored seed restarts the draw sequence: the first number seeds
            // the prototype and the second seeds the population.
            _utility = new OptimizationUtility(_utility.Seed);
            _prototype = new PointSolverChromosome_Async(_maxPoint, _targets, _utility.NextRandomInteger());
            _population = new PointDynamicPopulationAsync<PointSolverChromosome_Async>(_prototype, OptimizationSettings, _utility.NextRandomInteger());
        }

        /// <summary>
        /// The degreeOfParallelism value, -1 by default, is passed to Run unchanged, and IsRunning
        /// is set before Run is called.
        /// </summary>
        public void StartSolving(IProgress<PointSolverProgress> progress, int degreeOfParallelism = -1)
        {
            if (_population == null)
            {
                _population = new PointDynamicPopulationAsync<PointSolverChromosome_Async>(_prototype, OptimizationSettings, _utility.NextRandomInteger());
            }
            IsRunning = true;
            _population.Run(progress, degreeOfParallelism);
        }
        public void StopSolving()
        {
            if (_population == null) return;

            IsRunning = false;
            _population.Stop();

        }

        /// <summary>
        /// Returns an empty list when there is no population. Otherwise it projects each ready
        /// chromosome to its Solution point.
        /// </summary>
        public List<Point> GetResults()
        {
            if (_population == null)
            {
                return new List<Point>();
            }

            return _population.GetReadySolutions().Select(c => c.Solution).ToList();
        }
    }
}
