/*
 * Samples the sun's position for one observer at evenly spaced instants over a time interval. It
 * turns the result into a yellow polyline scene or a Markdown-style text report. The constructor
 * validates and stores the interval and step, then splits the interval into instants with
 * TimeInterval.DivideByTimeSpan. It then computes one PositionInSky per instant, so DateTimeSteps
 * and PositionsInSky have equal length and matching indices. Clone recomputes everything from the
 * same settings.
 */
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerImportExport;
using NextDesignerMathematics.Converters;
using System;
using System.Collections.Generic;
using System.Text;
namespace NextDesignerNature
{
	public class SunPath : IElementSceneConvertable
	{
		public LocationOnEarth ObserverLocationOnEarth { get; }

		public TimeInterval TimeInterval
		{
			get
			{
				return this._timeInterval;
			}
			private set
			{
				// Only the years are checked, so any instant within the years 2001 to 2099 passes.
				if (value.Start.Year < 2001 || value.End.Year > 2099)
				{
					throw new ArgumentException("Time Interval should be in between years 2001 and 2099");
				}
				this._timeInterval = value;
			}
		}

		public TimeSpan Step
		{
			get
			{
				return this._step;
			}
			private set
			{
				// The TimeSpan constructor already refuses negative values, so in practice this
				// rejects only a zero step.
				if (value.Milliseconds <= 0L)
				{
					throw new ArgumentException("Step should be > 0 for Sun Path");
				}
				// Compares against the interval's length, so TimeInterval must be assigned before
				// Step; a step longer than the interval throws.
				if (value > this.TimeInterval.GetTimeSpan())
				{
					throw new ArgumentException("Step should be larger than Time Interval for Sun Path");
				}
				this._step = value;
			}
		}

		public TrueNorth TrueNorth { get; }

		public List<DateTime> DateTimeSteps { get; }

		public List<PositionInSky> PositionsInSky { get; }

		public SunPath(LocationOnEarth observerLocationOnEarth, TimeInterval timeInterval, TimeSpan step, TrueNorth trueNorth)
		{
			this.ObserverLocationOnEarth = observerLocationOnEarth;
			// Order matters here: the Step setter reads TimeInterval, and the two lists below read
			// both.
			this.TimeInterval = timeInterval.Clone();
			this.Step = step;
			this.TrueNorth = trueNorth;
			// Example: 06:00 to 07:00 with a 25-minute step yields 06:00, 06:25 and 06:50. End is
			// included only when the span is a whole multiple of the step.
			this.DateTimeSteps = this.TimeInterval.DivideByTimeSpan(this.Step);
			// Must run after DateTimeSteps is filled, because GetPositionsInSky walks that list.
			this.PositionsInSky = this.GetPositionsInSky();
		}

		public override string ToString()
		{
			StringBuilder settingsReport = this.CreateSettingsReport();
			StringBuilder resultsReport = this.CreateResultsReport();
			string settingsText;
			if (settingsReport == null)
			{
				settingsText = null;
			}
			else
			{
				settingsText = settingsReport.ToString();
			}
			string separator = "\n\n";
			string resultsText;
			if (resultsReport == null)
			{
				resultsText = null;
			}
			else
			{
				resultsText = resultsReport.ToString();
			}
			// A blank line separates the settings section from the results section.
			return settingsText + separator + resultsText;
		}

		public ElementScene ToElementScene()
		{
			// The polyline uses radius 100 and carries the merged location, north and interval
			// properties.
			Element element = new Element(this.ToPolyline(100.0), System.Drawing.Color.Yellow, TextTools.Merge(new List<Dictionary<string, string>>
			{
				this.ObserverLocationOnEarth.ToProperties(),
				this.TrueNorth.ToProperties(),
				this.TimeInterval.ToProperties()
			}));
			return new ElementScene(new List<Element>
			{
				element
			});
		}

		public SunPath Clone()
		{
			return new SunPath(this.ObserverLocationOnEarth, this.TimeInterval.Clone(), this.Step, this.TrueNorth);
		}

		public Polyline ToPolyline(double radius)
		{
			List<Point> list = new List<Point>();
			foreach (PositionInSky positionInSky in this.PositionsInSky)
			{
				// Points follow time order and use the model azimuth, so the polyline traces the
				// path in the model's orientation.
				list.Add(positionInSky.GetLocationPointForModel(radius));
			}
			return new Polyline(list);
		}

		private List<PositionInSky> GetPositionsInSky()
		{
			List<PositionInSky> list = new List<PositionInSky>();
			foreach (DateTime date in this.DateTimeSteps)
			{
				list.Add(PositionInSky.GetForSun(this.ObserverLocationOnEarth, date, this.TrueNorth));
			}
			return list;
		}

		private StringBuilder CreateSettingsReport()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("### Sun Path Settings");
			stringBuilder.Append("\n\n");
			stringBuilder.Append("- Observer location on Earth: " + this.ObserverLocationOnEarth.ToString());
			stringBuilder.Append("\n");
			stringBuilder.Append("- Time interval: " + ((this.TimeInterval != null) ? this.TimeInterval.ToString() : null));
			stringBuilder.Append("\n");
			stringBuilder.Append(string.Concat(new string[]
			{
				"- Step: ",
				this.Step.ToString(),
				"\n- True North Angle: ",
				this.TrueNorth.ToString()
			}));
			return stringBuilder;
		}

		private StringBuilder CreateResultsReport()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("### Sun Path Results");
			stringBuilder.Append("\n\n");
			stringBuilder.Append("- Number of steps: " + this.PositionsInSky.Count.ToString());
			stringBuilder.Append("\n");
			stringBuilder.Append("- Result table:");
			stringBuilder.Append("\n\n");
			stringBuilder.Append("| Step Id | Date Time | True Altitude [deg] | True Azimuth [deg] | Model Altitude [deg] | Model Azimuth [deg] |");
			stringBuilder.Append("\n");
			stringBuilder.Append("| ------- | --------- | ------------------- | ------------------ | -------------------- | ------------------- |");
			stringBuilder.Append("\n");
			// Relies on DateTimeSteps[i] matching PositionsInSky[i]. Angles are stored in radians
			// and converted to degrees for the table.
			for (int i = 0; i < this.PositionsInSky.Count; i++)
			{
				stringBuilder.Append(string.Concat(new string[]
				{
					"| ",
					i.ToString(),
					" | ",
					this.DateTimeSteps[i].ToString(),
					" | ",
					this.PositionsInSky[i].TrueAltitude.ToDegrees().ToStringReport(),
					" | ",
					this.PositionsInSky[i].TrueAzimuth.ToDegrees().ToStringReport(),
					" | ",
					this.PositionsInSky[i].ModelAltitude.ToDegrees().ToStringReport(),
					" | ",
					this.PositionsInSky[i].ModelAzimuth.ToDegrees().ToStringReport(),
					" |"
				}));
				stringBuilder.Append("\n");
			}
			return stringBuilder;
		}

		private TimeSpan _step;

		private TimeInterval _timeInterval;
	}
}
