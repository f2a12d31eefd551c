using NextDesignerElements;
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Optimization;
using NextDesignerGeometry.Geometry;

namespace CallaNex.Solvers
{
    /// <summary>
    /// A custom implementation of the clustering algorithm.
    /// </summary>
    public class DBSCAN_DradalioSolution
    {
        /// <summary>
        /// A similarity [0.0-1.0] threshold above which a pair of solutions is considered similar (and therefore is put into the same cluster).
        /// </summary>
        public double SimilarityThreshold { get; set; } = 0.5;

        /// <summary>
        /// Desired distance between samples (point) to measure distance between solutions.
        /// </summary>
        public double SampleSpacing { get; set; } = 1.0;

        /// <summary>
        /// If set to true, the solution similarity algorithm will treat empty space as similar.
        /// </summary>
        public bool EmptySpacesAreSimilarity { get; set; } = true;

        /// <summary>
        /// Creates a clustering object.
        /// </summary>
        /// <param name="similarityThreshold">A similarity [0.0-1.0] threshold above which a pair of solutions is considered similar (and therefore is put into the same cluster).</param>
        /// <param name="sampleSpacing">Desired distance between samples (point) to measure distance between solutions.</param>
        /// <param name="treatEmptySpacesAsSimilarity">If set to true, the solution similarity algorithm will treat empty space as similar.</param>
        public DBSCAN_DradalioSolution(double similarityThreshold, double sampleSpacing, bool treatEmptySpacesAsSimilarity)
        {
            this.SimilarityThreshold = similarityThreshold;
            this.SampleSpacing = sampleSpacing;
            this.EmptySpacesAreSimilarity = treatEmptySpacesAsSimilarity;
        }

        /// <summary>
        /// Calculates bitmasks that are used to find similarity between solutions.
        /// </summary>
        /// <param name="solutions">The list of solutions to clusterize.</param>
        /// <returns></returns>
        public List<bool[]> CalculateBitmasks(List<Solution> solutions)
        {
            // Each solution is sampled independently at SampleSpacing; the sample points are
            // discarded, so only the bitmask order matters. Masks compared later must come from
            // the same spacing to be comparable.
            return solutions.Select(s =>
            {
                List<Point> points;
                return Prototypes.GenerateBuildingBitmask(s, SampleSpacing, out points);
            }).ToList();
        }

        /// <summary>
        /// Clusterizes solution similar to each other <see cref="SimilarityThreshold"/> into clusters.
        /// </summary>
        /// <param name="bitmasks">The list of bitmask representing possible solution.</param>
        /// <param name="sortClusters">If set to true, sorts not only the solutions within a cluster to form a "drift", but also keeps similar clusters in another order (but keeps the cluster order).</param>
        /// <returns></returns>
        public List<List<int>> Cluster(List<bool[]> bitmasks, bool sortClusters)
        {
            //B0 Non visited solutions
            //C0 A group of clusters is an empty list
            List<List<int>> clusters = new List<List<int>>();
            //B1 We go through all the solutions
            bool[] visited = new bool[bitmasks.Count];
            // Every index ends in exactly one cluster: an unvisited index starts a new cluster,
            // and ExpandCluster marks everything reachable through neighbours as visited. There is
            // no noise class, so an isolated solution forms a cluster of one. An empty list gives
            // no clusters.
            for (int i = 0; i < bitmasks.Count; i++)
            {
                //B2 If the solution has not been visited > We add it to the current cluster.
                if (!visited[i])
                {   
                    //B3 Mark it as visited
                    visited[i] = true;
                    //C1 We find its neighbours so that it belongs to a dense group of cluster.
                    var neighbours = GetNeighbours(i, bitmasks);            
                    //C2 We start with an empty cluster
                    var cluster = new List<int>();
                    //C3 We expand the cluster to add the initial solution and its neighbours
                    clusters.Add(ExpandCluster(i, neighbours, cluster, bitmasks, ref visited));
                }
            }

            //C+ Sort the clusters to form a "drift"
            if(sortClusters == true)
            {
                // Members are reordered first so that each cluster's first and last members are
                // meaningful for SortClusters, which compares the last member of the previous
                // cluster with the first member of each candidate.
                for (int i = 0; i < clusters.Count; i++)
                {
                    clusters[i] = SortWithinCluster(clusters[i], bitmasks);
                }

                // Clusters are reordered only as whole units; their internal order from
                // SortWithinCluster is kept.
                clusters = SortClusters(clusters, bitmasks);
            }

            return clusters;
        }

        /// <summary>
        /// Finds indices of all neighbors to a given candidate solution.
        /// </summary>
        /// <param name="candidateIndex">The index of the candidate solution (from <paramref name="bitmasks"/>).</param>
        /// <param name="bitmasks">The collection of possible solution</param>
        /// <returns></returns>
        private List<int> GetNeighbours(int candidateIndex, List<bool[]> bitmasks)
        {
            List<int> neighbors = new List<int>();
            // Quadratic in the number of solutions per call, and ExpandCluster calls this once per
            // newly visited member, so clustering costs O(n²) similarity evaluations overall.
            for (int other = 0; other < bitmasks.Count; other++)
            {
                if (other != candidateIndex)
                {
                    // Inclusive test: a pair exactly at SimilarityThreshold counts as neighbours.
                    // A threshold of 0 links everything into one cluster, and a threshold above 1
                    // leaves every solution alone.
                    if (SolutionSimilarityComparer.CalculateSimilarity(bitmasks[candidateIndex], bitmasks[other], EmptySpacesAreSimilarity) >= SimilarityThreshold)
                    {
                        neighbors.Add(other);
                    }
                }
            }
            return neighbors;
        }

        /// <summary>
        /// Expands the current cluster by including all neighbours of the candidate that haven't been visited before.
        /// </summary>
        /// <param name="candidateIndex">The index of the candidate solution (from <paramref name="solutionBitmasks"/>).</param>
        /// <param name="neighbors">The list of the candidate solution's neighbors (based on <see cref="SimilarityThreshold"/>.</param>
        /// <param name="cluster">Current list of cluster members (indices of solutions from <paramref name="solutionBitmasks"/>).</param>
        /// <param name="solutionBitmasks">The collection of possible solution.</param>
        /// <param name="visited">The boolean array, denoting which solutions have been visited (and which have not).</param>
        /// <returns></returns>
        private List<int> ExpandCluster(int candidateIndex, List<int> neighbors, List<int> cluster, List<bool[]> solutionBitmasks, ref bool[] visited)
        {
            //add the candidate to the cluster. 
            cluster.Add(candidateIndex);

            // The list grows while it is being iterated, so Count is re-read on every pass; a
            // foreach would throw here. This makes the expansion transitive: neighbours of
            // neighbours join the cluster.
            for (int i = 0; i < neighbors.Count; i++)
            {
                //get one of the candidates neighbour
                int candidateNeighbourIndex = neighbors[i];

                // Only the first visit expands neighbours. An index already visited by an earlier
                // cluster is never reached here, because similarity is symmetric and it would have
                // pulled this candidate into that cluster.
                if (!visited[candidateNeighbourIndex])
                {
                    //If a neighbour has't been visited before then mark it as visited
                    visited[candidateNeighbourIndex] = true;

                    //find all the neighbours the neighbour has
                    List<int> candidateNeighbours = GetNeighbours(candidateNeighbourIndex, solutionBitmasks);

                    //add all new neighbours to the neighbours list
                    neighbors.AddRange(candidateNeighbours.Except(neighbors));
                }

                //if the neighbour is not yet a member of this cluster include it into the cluster
                if (!cluster.Contains(candidateNeighbourIndex))
                {
                    // The candidate itself can come back as a neighbour of its neighbours, so this
                    // check keeps the cluster free of duplicates.
                    cluster.Add(candidateNeighbourIndex);
                }
            }
            return cluster;
        }

        /// <summary>
        /// Sorts the clusters to form a "drift" so that clusters with the least similarity are far from each other in the solution list.
        /// </summary>
        /// <param name="clusters">The current list of clusters.</param>
        /// <param name="bitmasks">The collection of possible solution.</param>
        /// <returns></returns>
        private List<List<int>> SortClusters(List<List<int>> clusters, List<bool[]> bitmasks)
        {
            // Guards clusters[0] below.
            if (clusters.Count == 0) { return clusters; }

            HashSet<int> solutionsToPlay = new HashSet<int>();
            HashSet<int> playedSolutions = new HashSet<int>();

            //E0 Initialize needed variables
            List<bool[]> allBitmasks = bitmasks;
            List<List<int>> allClusters = clusters;
            List<List<int>> newClusterer = new List<List<int>>();

            //E1 We store all the solutions in different clusters into a list to play
            foreach (int cluster in clusters.SelectMany(x => x))
            {
                solutionsToPlay.Add(cluster);
            }

            //E2 Choose the biggest cluster to start with
            int biggestClusterIndex = 0;
            // On equal sizes the earliest cluster wins because the comparison is strict.
            int biggestClusterCount = clusters[0].Count;
            bool[] clustersPlayed = new bool[clusters.Count];
            for (int i = 1; i < clusters.Count; i++)
            {
                if (clusters[i].Count > biggestClusterCount)
                {
                    biggestClusterCount = clusters[i].Count;
                    biggestClusterIndex = i;
                }
            }
            newClusterer.Add(clusters[biggestClusterIndex]);
            clustersPlayed[biggestClusterIndex] = true;

            //E3 seek the closest cluster bitmask to the previously played solution and play it (we use the last added solution of the last played cluster ) until there are no clusters left to play
            for (int i = 1; i < clusters.Count; i++)
            {
                //Get Lastplayed solution of the last cluster played
                bool[] lastPlayedSolution = allBitmasks[newClusterer.Last().Last()];
                double mostSimilarClusterSimilarity = -1.0;
                // Reused as "best candidate" index. Since similarity is at least 0 and the start
                // value is -1, an unplayed cluster is always chosen while any remain.
                biggestClusterIndex = 0;
                for (int o = 0; o < clusters.Count; o++)
                {
                    if (!clustersPlayed[o])
                    {
                        // Only the first member stands for the candidate cluster, which after
                        // SortWithinCluster is its original seed.
                        bool[] candidateSolution = allBitmasks[clusters[o][0]];

                        //Find the similarity between the last solution played and the candidate to be played in the non played cluster.
                        double similarity = SolutionSimilarityComparer.CalculateSimilarity(lastPlayedSolution, candidateSolution, EmptySpacesAreSimilarity);
                        // Strict comparison: on ties the lowest cluster index wins, so the order
                        // is deterministic.
                        if (similarity > mostSimilarClusterSimilarity)
                        {
                            biggestClusterIndex = o; // The first solution that is played in a cluster is the first in the cluster list
                            mostSimilarClusterSimilarity = similarity;
                        }
                    }
                }

                //Add the whole most similar cluster to the new clusterers
                newClusterer.Add(clusters[biggestClusterIndex]);
                clustersPlayed[biggestClusterIndex] = true;
            }

            // E4: Add all solutions of all sorted clusters to the list of played solutions.
            foreach (int cluster in newClusterer.SelectMany(x => x))
            {
                playedSolutions.Add(cluster);
            }
            // E5 Check integrity, no solutions are missing and there are no duplicates.
            if (solutionsToPlay.Count != playedSolutions.Count)
            {
                // Set sizes catch a dropped solution; the count check below catches one placed
                // twice. Both hold by construction, so a throw means the clusters shared an index.
                throw new InvalidOperationException("Cluster sorting resulted in skipping some solutions");
            }
            if (allClusters.SelectMany(x => x).Count() != newClusterer.SelectMany(x => x).Count())
            {
                throw new InvalidOperationException("Cluster sorting resulted in duplicating some solutions");
            }
            return newClusterer;
        }


        /// <summary>
        /// Sorts solutions within one cluster to form a "drift".
        /// </summary>
        /// <param name="cluster">The cluster to sort.</param>
        /// <param name="bitmasks">The collection of possible solution.</param>
        /// <returns></returns>
        private List<int> SortWithinCluster(List<int> cluster, List<bool[]> bitmasks)
        {
            HashSet<int> solutionsToPlay = new HashSet<int>(cluster);
            List<int> playedSolutions = new List<int>();
            double mostSimilarSolutionSimilarity = 0.0;
            int mostSimilarSolution = 0;
            // The first member always stays first, so the head of the cluster, which is its seed
            // from Cluster, anchors the chain. An empty cluster would throw here, but Cluster
            // never produces one.
            playedSolutions.Add(cluster[0]);
            bool[] solutionPlayed = new bool[cluster.Count];
            solutionPlayed[0] = true;
            // Greedy nearest-neighbour chain: each step picks the unplayed member most similar to
            // the last one placed. Adjacent items look alike, but the whole path is not optimised.
            for (int i = 1; i < cluster.Count; i++)
            {
                bool[] lastPlayedSolution = bitmasks[playedSolutions.Last()];
                // Reset to -1 each round so some unplayed member is always picked, even at
                // similarity 0.
                mostSimilarSolutionSimilarity = -1.0;
                mostSimilarSolution = 0;
                //seek the closest bitmask to the previously played solution and play the solution with that mask until there are no solutions left to play in the cluster
                for (int o = 0; o < cluster.Count; o++)
                {
                    if (!solutionPlayed[o])
                    {
                        bool[] candidateSolution = bitmasks[cluster[o]];
                        double similarity = SolutionSimilarityComparer.CalculateSimilarity(lastPlayedSolution, candidateSolution, EmptySpacesAreSimilarity);
                        if (similarity > mostSimilarSolutionSimilarity)
                        {
                            mostSimilarSolution = o;
                            mostSimilarSolutionSimilarity = similarity;
                        }
                    }
                }
                playedSolutions.Add(cluster[mostSimilarSolution]);
                solutionPlayed[mostSimilarSolution] = true;
            }

            HashSet<int> playedSolutionsSet = new HashSet<int>(playedSolutions);

            if (solutionsToPlay.Count != playedSolutionsSet.Count)
            {
                throw new InvalidOperationException("Sorting within a cluster resulted in skipping some solutions");
            }
            if (cluster.Count != playedSolutions.Count)
            {
                throw new InvalidOperationException("Sorting within a cluster resulted in duplicating some solutions");
            }

            return playedSolutions;
        }

    }
}
