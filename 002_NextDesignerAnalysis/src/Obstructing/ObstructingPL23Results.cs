namespace NextDesignerAnalysis.Obstructing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using Newtonsoft.Json;
    using NextDesignerGeometry.Extensions;
    using NextDesignerGeometry.Geometry;
    using NextDesignerGeometry.Graphics;
    using NextDesignerGeometry.Interfaces;
    using NextDesignerMathematics.Converters;
    using NextDesignerMathematics.Interfaces;

    /// <summary>
    /// Holds the full <see cref="ObstructingPL23"/> Results.
    /// </summary>
    /// <seealso cref="NextDesignerGeometry.Interfaces.IElementSceneConvertable" />
    public class ObstructingPL23Results : IElementSceneConvertable, IJsonConvertable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObstructingPL23Results"/> class.
        /// </summary>
        /// <param name="linesThatRepresentHitsIgnored">Hits that are inside the core of the cone segment, they were ignored.</param>
        /// <param name="linesThatRepresentHits">Lines that represents hits.</param>
        /// <param name="linesThatRepresentMiss">All the misses (Lines Represent).</param>
        /// <param name="sourceBooleans">Results per source.</param>
        /// <param name="sources">Source Rays.</param>
        /// <param name="maximumAnglesWithoutHitsForEachSource">Maximum Angles Without Hits For Each Source.</param>
        /// <param name="angleWithoutHitsRequiredToPass">The angle without hits required to pass.</param>
        public ObstructingPL23Results(List<Line> linesThatRepresentHitsIgnored, List<Line> linesThatRepresentHits, List<Line> linesThatRepresentMiss, 
            List<bool> sourceBooleans, List<Ray> sources, List<double> maximumAnglesWithoutHitsForEachSource, double angleWithoutHitsRequiredToPass)
        {
            this.LinesThatRepresentHitsIgnored = linesThatRepresentHitsIgnored;
            this.LinesThatRepresentHits = linesThatRepresentHits;
            this.LinesThatRepresentMiss = linesThatRepresentMiss;
            this.SourceBooleans = sourceBooleans;
            this.Sources = sources;
            this.MaximumAnglesWithoutHitsForEachSource = maximumAnglesWithoutHitsForEachSource;
            this.AngleWithoutHitsRequiredToPass = angleWithoutHitsRequiredToPass;
            // Computed last, once SourceBooleans has been assigned.
            this.SourcePassRatio = this.CalculateSourcePassRatio();
        }

        /// <summary>
        /// Gets the lines that represent hits, that were ignored.
        /// </summary>
        /// <value>
        /// The lines that represent hits ignored.
        /// </value>
        public List<Line> LinesThatRepresentHitsIgnored { get; }

        /// <summary>
        /// Gets the lines that represent hits.
        /// </summary>
        /// <value>
        /// The lines that represent hits.
        /// </value>
        public List<Line> LinesThatRepresentHits { get; }

        /// <summary>
        /// Gets the lines that represent miss.
        /// </summary>
        /// <value>
        /// The lines that represent miss.
        /// </value>
        public List<Line> LinesThatRepresentMiss { get; }

        /// <summary>
        /// Gets the source booleans.
        /// </summary>
        /// <value>
        /// The source booleans.
        /// </value>
        public List<bool> SourceBooleans { get; }

        /// <summary>
        /// Gets the sources.
        /// </summary>
        /// <value>
        /// The sources.
        /// </value>
        public List<Ray> Sources { get; }

        /// <summary>
        /// Gets the maximum angles without hits for each source.
        /// </summary>
        /// <value>
        /// The maximum angles without hits for each source.
        /// </value>
        public List<double> MaximumAnglesWithoutHitsForEachSource { get; }

        /// <summary>
        /// Gets the angle without hits required to pass.
        /// </summary>
        /// <value>
        /// The angle without hits required to pass.
        /// </value>
        public double AngleWithoutHitsRequiredToPass { get; }

        /// <summary>
        /// Gets the source pass ratio.
        /// </summary>
        /// <value>
        /// The source pass ratio.
        /// </value>
        public double SourcePassRatio { get; }

        /// <summary>
        /// Returns a <see cref="System.String" /> Markdown report that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder stringBuilder = this.CreateResultsReport();
            return stringBuilder.ToString();
        }

        /// <summary>
        /// To the json.
        /// </summary>
        /// <returns>JSON string representation of this instance.</returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Froms the json.
        /// </summary>
        /// <param name="jsonString">The json string.</param>
        /// <returns>ObstructingPL23Results instance.</returns>
        public static ObstructingPL23Results FromJson(string jsonString)
        {
            // JSON property names are matched to the constructor parameters, which then recompute
            // SourcePassRatio from SourceBooleans.
            ObstructingPL23Results result = JsonConvert.DeserializeObject<ObstructingPL23Results>(jsonString);
            return result;
        }

        /// <summary>
        /// Returns true if within tolerance equal.
        /// </summary>
        /// <param name="another">Another instance of <see cref="ObstructingPL23Results"/> class.</param>
        /// <returns>True or False depending on equality.</returns>
        public bool ToleranceEquals(ObstructingPL23Results another)
        {
            // Every list is compared element by element in order, so equal contents in a different
            // order count as not equal.
            if (!this.CheckIfLinesToleranceEquals(this.LinesThatRepresentHits, another.LinesThatRepresentHits))
            {
                return false;
            }

            if (!this.CheckIfLinesToleranceEquals(this.LinesThatRepresentHitsIgnored, another.LinesThatRepresentHitsIgnored))
            {
                return false;
            }

            if (!this.CheckIfLinesToleranceEquals(this.LinesThatRepresentMiss, another.LinesThatRepresentMiss))
            {
                return false;
            }

            if (!this.CheckIfBooleansEquals(this.SourceBooleans, another.SourceBooleans))
            {
                return false;
            }

            if (!this.CheckIfRaysToleranceEquals(this.Sources, another.Sources))
            {
                return false;
            }

            if (!this.CheckIfNumbersNumericalToleranceEquals(this.MaximumAnglesWithoutHitsForEachSource, another.MaximumAnglesWithoutHitsForEachSource))
            {
                return false;
            }

            if (!this.AngleWithoutHitsRequiredToPass.NumericalToleranceEquals(another.AngleWithoutHitsRequiredToPass))
            {
                return false;
            }

            if (!this.SourcePassRatio.NumericalToleranceEquals(another.SourcePassRatio))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts instance of the <see cref="T:NextDesignerGeometry.Extensions.ElementScene" /> class.
        /// </summary>
        /// <returns>
        /// ElementScene instance.
        /// </returns>
        public ElementScene ToElementScene()
        {
            List<Element> elements = new List<Element>();
            // SourceBooleans, Sources and MaximumAnglesWithoutHitsForEachSource are read with one
            // shared index, so they must have the same length and order.
            for (int i = 0; i < this.SourceBooleans.Count; i++)
            {
                // Each source is a point coloured green for pass and red for fail; hit lines are
                // red, ignored hits yellow, misses green.
                Color color = this.SourceBooleans[i] ? Color.Green : Color.Red;
                elements.Add(new Element(this.Sources[i].Origin, color, new Dictionary<string, string>()
                {
                    { "Source Id", i.ToString() },
                    { "Max Angle Without Hits [deg]", this.MaximumAnglesWithoutHitsForEachSource[i].ToDegrees().ToStringReport() },
                    { "Angle Required To Pass [deg]", this.AngleWithoutHitsRequiredToPass.ToDegrees().ToStringReport() },
                    { "Result", this.SourceBooleans[i].ToString() },
                }));
            }

            foreach (var line in this.LinesThatRepresentHits)
            {
                elements.Add(new Element(line, Color.Red));
            }

            foreach (var line in this.LinesThatRepresentHitsIgnored)
            {
                elements.Add(new Element(line, Color.Yellow));
            }

            foreach (var line in this.LinesThatRepresentMiss)
            {
                elements.Add(new Element(line, Color.Green));
            }

            return new ElementScene(elements);
        }

        /// <summary>
        /// Returns true if lines within tolerance equal.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <returns>True or false depending on equality.</returns>
        private bool CheckIfLinesToleranceEquals(List<Line> a, List<Line> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true if rays within tolerance equal.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <returns>True or false depending on tolerance equality.</returns>
        private bool CheckIfRaysToleranceEquals(List<Ray> a, List<Ray> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true if double numbers within numerical tolerance equal.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <returns>True or false depending on numerical tolerance equality.</returns>
        private bool CheckIfNumbersNumericalToleranceEquals(List<double> a, List<double> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].NumericalToleranceEquals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true if booleans equal.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <returns>True or false depending on boolean's equality.</returns>
        private bool CheckIfBooleansEquals(List<bool> a, List<bool> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculates the source pass ratio.
        /// </summary>
        /// <returns>An instance of the <see cref="double"/> class.</returns>
        private double CalculateSourcePassRatio()
        {
            // Fraction of sources that passed, from 0 to 1. Example: 3 of 4 gives 0.75. An empty
            // list gives 0/0, which is NaN.
            return this.SourceBooleans.Count(c => c) / (double)this.SourceBooleans.Count;
        }

        /// <summary>
        /// Creates the results report.
        /// </summary>
        /// <returns>Results report in StringBuilder class.</returns>
        private StringBuilder CreateResultsReport()
        {
            string angleRequired = this.AngleWithoutHitsRequiredToPass.ToDegrees().ToStringReport();

            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append($"### ObstructingPL23 Results");
            stringBuilder.Append("\n\n");

            stringBuilder.Append("- Number of sources checked: " + this.SourceBooleans.Count.ToString());
            stringBuilder.Append("\n");

            stringBuilder.Append("- Result table:");
            stringBuilder.Append("\n\n");

            stringBuilder.Append("| Source Id | Max Angle Without Hits [deg] | Angle Required To Pass [deg] | Result |");
            stringBuilder.Append("\n");

            stringBuilder.Append("| --------- | ---------------------------- | ---------------------------- | ------ |");
            stringBuilder.Append("\n");
            // Loops over the angle list but also reads SourceBooleans, so both must have equal
            // length.
            for (int i = 0; i < this.MaximumAnglesWithoutHitsForEachSource.Count; i++)
            {
                stringBuilder.Append("| " + i.ToString() + " | " + this.MaximumAnglesWithoutHitsForEachSource[i].ToDegrees().ToStringReport() + 
                                     " | " + angleRequired + " | " + this.SourceBooleans[i].ToString() + " |");
                stringBuilder.Append("\n");
            }

            stringBuilder.Append("\n");

            // Ratio shown both as a fraction and as a percentage, for example 0.75 = 75%.
            stringBuilder.Append("- Source Pass Ratio: " + this.SourcePassRatio.ToStringReport() + 
                " = " + (this.SourcePassRatio * 100).ToStringReport() + "%");

            return stringBuilder;
        }
    }
}
