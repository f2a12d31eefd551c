/*
 * Wraps intervals for editing and converts them to and from the mathematical interval types.
 * WrappedIntegerInterval1D keeps Start <= End. When it holds a range of non-zero length, each
 * setter also keeps the new endpoint inside that range, but the constructors check only the
 * ordering. ElementIntervalWrapper provides the extension methods that move values between
 * IntervalInt1D or Interval1D and the wrapped forms.
 */
using NextDesignerMathematics.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using System;
using System.ComponentModel.DataAnnotations;

namespace NextDesignerElements.Parameters
{
	public class WrappedIntegerInterval1D
	{
		private int _start;
		private int _end;
		private IntervalInt1D _range;

		public int Start
		{
			get
			{
				return _start;
			}
			set
			{
				// Start is checked against the current End: to move 2–5 to 7–9, set End = 9 first,
				// because setting Start = 7 first throws (7 > 5).
				if (value > _end)
				{
					throw new System.ArgumentException("Start for Interval1D should be <= End");
				}

				// A zero-length range means no bounds; otherwise the value must pass
				// range.DoesContain.
				if (_range.GetLength() != 0 && !_range.DoesContain(value))
				{
					throw new System.ArgumentException($"Value out of range. Min: {_range.Start} Max: {_range.End}");
				}

				_start = value;
			}
		}

		public int End
		{
			get
			{
				return _end;
			}
			set
			{
				if (value < _start)
				{
					throw new System.ArgumentException("End for Interval1D should be >= Start");
				}

				if (_range.GetLength() != 0 && !_range.DoesContain(value))
				{
					throw new System.ArgumentException($"Value out of range. Min: {_range.Start} Max: {_range.End}");
				}

				_end = value;
			}
		}

		/// <summary>
		/// The endpoints are not checked against range here, only later through the setters.
		/// </summary>
		public WrappedIntegerInterval1D(int start, int end, IntervalInt1D range)
		{
			if (start > end)
			{
				throw new System.ArgumentException("Interval cannot have Start > End");
			}

			_start = start;
			_end = end;
			_range = range;
		}

		/// <summary>
		/// _range keeps the default value of IntervalInt1D.
		/// </summary>
		public WrappedIntegerInterval1D(int start, int end)
		{
			if (start > end)
			{
				throw new System.ArgumentException("Interval cannot have Start > End");
			}

			_start = start;
			_end = end;
		}
	}

	public static class ElementIntervalWrapper
	{
		public static Interval1D ToMathInterval(this WrappedInterval1D interval)
		{
			return new Interval1D(interval.Start, interval.End);
		}

		public static WrappedInterval1D ToElementInterval(this Interval1D interval)
		{
			return new WrappedInterval1D(interval.Start, interval.End);
		}

		public static WrappedInterval1D ToElementInterval(this Interval1D interval, Interval1D range)
		{
			return new WrappedInterval1D(interval.Start, interval.End, range);
		}

		/// <summary>
		/// Only Start and End are carried over; the wrapper's range is dropped.
		/// </summary>
		public static IntervalInt1D ToMathInterval(this WrappedIntegerInterval1D interval)
		{
			return new IntervalInt1D(interval.Start, interval.End);
		}

		public static WrappedIntegerInterval1D ToElementInterval(this IntervalInt1D interval)
		{
			return new WrappedIntegerInterval1D(interval.Start, interval.End);
		}

		public static WrappedIntegerInterval1D ToElementInterval(this IntervalInt1D interval, IntervalInt1D range)
		{
			return new WrappedIntegerInterval1D(interval.Start, interval.End, range);
		}

		/// <summary>
		/// The range endpoints are cast to int, which drops the fraction: a range of 1.9 to 10.7
		/// becomes 1 to 10.
		/// </summary>
		public static WrappedIntegerInterval1D ToElementInterval(this IntervalInt1D interval, Interval1D range)
		{
			IntervalInt1D integerRange = new IntervalInt1D((int)range.Start, (int)range.End);

			return new WrappedIntegerInterval1D(interval.Start, interval.End, integerRange);
		}
	}
}
