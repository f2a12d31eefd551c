namespace NextDesignerAnalysis.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using NextDesignerGeometry.Graphics;
    using NextDesignerMathematics.Converters;

    /// <summary>
    /// Helps to create View Quality Ratings for each pixel in Frame.
    /// </summary>
    public static class ViewQuality
    {
        /// <summary>
        /// Rates the specified Frame with corresponded List of pixel names.
        /// </summary>
        /// <param name="frameToAnalyze">The frame to analyze.</param>
        /// <param name="meshRatings">The mesh ratings corresponded by indexes with Frame.Pixels values.</param>
        /// <param name="backgroundRating">The background rating.</param>
        /// <returns>ViewQualityRating instance.</returns>
        public static ViewQualityRating Rate(this Frame frameToAnalyze, List<double> meshRatings, double backgroundRating)
        {
            // Indexed [row, col], so the first dimension is height and the second is width,
            // matching Frame.Pixels.
            double[,] ratings = new double[frameToAnalyze.HeightResolution, frameToAnalyze.WidthResolution];
            try
            {
                for (int row = 0; row < frameToAnalyze.HeightResolution; row++)
                {
                    for (int col = 0; col < frameToAnalyze.WidthResolution; col++)
                    {
                        int id = frameToAnalyze.Pixels[row, col];
                        // A pixel id of -1 marks background; any other id is used as an index into
                        // meshRatings, so ids must lie in 0..Count-1.
                        ratings[row, col] = id == -1 ? backgroundRating : meshRatings[id];
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new ArgumentException("Check out if Meshes' names matches the Frame's pixels ids.");
            }

            return new ViewQualityRating(ratings);
        }

        /// <summary>
        /// Gets the view quality statistics for the frame.
        /// </summary>
        /// <param name="frameToAnalyze">The frame to analyze.</param>
        /// <param name="meshNames">The mesh names corresponded by indexes with Frame.Pixels values.</param>
        /// <param name="backgroundName">Name of the background.</param>
        /// <returns>ViewQualityStatistics instance</returns>
        public static ViewQualityStatistics GetStatistics(this Frame frameToAnalyze, List<string> meshNames, string backgroundName)
        {
            var stats = new Dictionary<string, int>();
            // Counts per pixel id come from the frame; ids are then mapped to names, so several
            // ids can merge into one name.
            var statistics = frameToAnalyze.GetStatistics();
            try
            {
                foreach (var stat in statistics)
                {
                    int id = stat.Key;
                    string name = id == -1 ? backgroundName : meshNames[id];
                    // Two ids with the same mesh name, or an id named like the background, add
                    // their counts together instead of throwing on a duplicate key.
                    if (stats.ContainsKey(name))
                    {
                        stats[name] += stat.Value;
                    }
                    else
                    {
                        stats.Add(name, stat.Value);
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new ArgumentException("Check out if Meshes' names matches the Frame's pixels ids.");
            }

            return new ViewQualityStatistics(stats);
        }
    }

    /// <summary>
    /// Holds View Quality Rating for each pixel in Frame.
    /// </summary>
    public class ViewQualityRating
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewQualityRating"/> class.
        /// </summary>
        /// <param name="ratings">The ratings for each pixel.</param>
        public ViewQualityRating(double[,] ratings)
        {
            this.Ratings = ratings;
            // Sum over every cell of the 2D array; Cast flattens it in row-major order.
            this.Sum = this.Ratings.Cast<double>().Sum();
        }

        /// <summary>
        /// Gets the array of pixel's ratings.
        /// </summary>
        /// <value>
        /// The ratings.
        /// </value>
        public double[,] Ratings { get; }

        /// <summary>
        /// Gets the sum of all ratings.
        /// </summary>
        /// <value>
        /// The sum.
        /// </value>
        public double Sum { get; }
    }

    /// <summary>
    /// Holds View Quality Statistics for each separated group in Frame.
    /// </summary>
    public class ViewQualityStatistics
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewQualityStatistics"/> class.
        /// Stats key is the name of some group and the value is the number of detected hits in this group.
        /// </summary>
        /// <param name="stats">The statistics.</param>
        public ViewQualityStatistics(Dictionary<string, int> stats)
        {
            this.Stats = stats;
            // Total of all group counts, so it equals the frame's pixel count only if every pixel
            // id was counted in stats.
            this.NumberOfAllPixels = this.Stats.Sum(x => x.Value);
            // Must run after NumberOfAllPixels is set, because the percentages divide by it.
            this.PercentageStats = this.CreatePercentageStats();
        }

        /// <summary>
        /// Gets the statistics.
        /// Key is the name of some group and the value is the number of detected hits in this group.
        /// </summary>
        /// <value>
        /// The stats.
        /// </value>
        public Dictionary<string, int> Stats { get; }

        /// <summary>
        /// Gets the number of all pixels in frame.
        /// </summary>
        /// <value>
        /// The number of all pixels.
        /// </value>
        public long NumberOfAllPixels { get; }

        /// <summary>
        /// Gets the percentage of how many pixels it takes in Frame for each separated group.
        /// </summary>
        /// <value>
        /// The percentage stats.
        /// </value>
        public Dictionary<string, double> PercentageStats { get; }

        /// <summary>
        /// Returns a <see cref="System.String" /> Markdown report that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append($"### View Quality Statistics");
            stringBuilder.Append("\n\n");

            stringBuilder.Append($"- Number of all pixels: {this.NumberOfAllPixels}");
            stringBuilder.Append("\n");

            stringBuilder.Append($"- Statistics:");
            stringBuilder.Append("\n\n");

            stringBuilder.Append($"| Name | Number of hits | How many pixels it takes in Frame [%] |");
            stringBuilder.Append("\n");

            stringBuilder.Append($"| ---- | -------------- | ------------------------------------- |");
            stringBuilder.Append("\n");

            foreach (var stat in this.Stats)
            {
                // Rows follow the dictionary's enumeration order; every key has a percentage
                // because both dictionaries share the same keys.
                stringBuilder.Append($"| {stat.Key} | {stat.Value} | {this.PercentageStats[stat.Key].ToStringReport()} |");
                stringBuilder.Append("\n");
            }

            stringBuilder.Append("\n");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Creates the percentage stats.
        /// </summary>
        /// <returns>Percentage Statistics.</returns>
        private Dictionary<string, double> CreatePercentageStats()
        {
            Dictionary<string, double> output = new Dictionary<string, double>();
            foreach (var stat in this.Stats)
            {
                // Share in percent. Example: 250 of 1000 pixels gives 25.0. An empty stats
                // dictionary gives no entries, so the zero total is never divided by.
                output.Add(stat.Key, ((double)stat.Value / this.NumberOfAllPixels) * 100.0);
            }

            return output;
        }
    }
}
