/*
 * Measurement units for values: plain value, text, counts, ratios, lengths, areas, angles and time
 * spans, implicitly numbered from 0.
 */
namespace CallaNex.Config
{
    public enum Unit
    {
        Value,
        Text,
        Count,
        Percentage,
        Ratio,
        Coefficient,
        Toggle,
        Option,
        Centimeters,
        Meters,
        SquareCentimeters,
        SquareMeters,
        Degrees,
        Radians,
        Seconds,
        Minutes,
        Hours,
        Days,
        Months,
        Years
    }
}
