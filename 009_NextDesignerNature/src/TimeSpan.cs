/*
 * Stores a non-negative duration as a whole number of milliseconds, separate from System.TimeSpan,
 * and renders it as text such as "1 day, 2 hours". The five-part constructor converts its parts to
 * milliseconds and rejects negative parts and totals beyond the long range. The four-part
 * constructor delegates to it with zero milliseconds. ToString splits the value back into units,
 * and the comparison operators let SunPath check a step against an interval length.
 */
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
namespace NextDesignerNature
{
	public readonly struct TimeSpan : IJsonConvertable
	{
		public long Milliseconds { get; }

		[JsonConstructor]
		public TimeSpan(long milliseconds)
		{
			if (milliseconds < 0L)
			{
				throw new ArgumentException("Time Span cannot be < 0");
			}
			this.Milliseconds = milliseconds;
		}

		public TimeSpan(long days, long hours, long minutes, long seconds)
		{
			this.Milliseconds = new TimeSpan(days, hours, minutes, seconds, 0L).Milliseconds;
		}

		public TimeSpan(long days, long hours, long minutes, long seconds, long milliseconds)
		{
			// The total is computed in double first, so the range check below sees an oversized
			// value rather than a wrapped long.
			double totalMilliseconds = (double)days * 8.64E+07 + (double)hours * 3600000.0 + (double)minutes * 60000.0 + (double)seconds * 1000.0 + (double)milliseconds;
			if (days < 0L || hours < 0L || minutes < 0L || seconds < 0L || milliseconds < 0L)
			{
				throw new ArgumentException("Values for Time Span cannot be < 0");
			}
			if (totalMilliseconds > 9.2233720368547758E+18)
			{
				throw new ArgumentException("Time Span too big for given values");
			}
			// After the checks, the exact long sum is used; for example, 1 hour and 30 minutes
			// gives 5400000.
			this.Milliseconds = days * 86400000L + hours * 3600000L + minutes * 60000L + seconds * 1000L + milliseconds;
		}

		public override string ToString()
		{
			// Values under one second are printed directly, which covers zero as "0 milliseconds".
			if (this.Milliseconds < 1000L)
			{
				return this.Milliseconds.ToString() + ((this.Milliseconds == 1L) ? " millisecond" : " milliseconds");
			}
			(long Days, long Hours, long Minutes, long Seconds, long Milliseconds) unpackedTimeSpan = this.RepackToDaysHoursMinutesSecondsMilliseconds();
			StringBuilder stringBuilder = new StringBuilder();
			// Units that are zero are skipped, and each unit written ends with ", ".
			if (unpackedTimeSpan.Days != 0L)
			{
				stringBuilder.Append(unpackedTimeSpan.Days);
				stringBuilder.Append(" ");
				stringBuilder.Append((unpackedTimeSpan.Days == 1L) ? "day" : "days");
				stringBuilder.Append(", ");
			}
			if (unpackedTimeSpan.Hours != 0L)
			{
				stringBuilder.Append(unpackedTimeSpan.Hours);
				stringBuilder.Append(" ");
				stringBuilder.Append((unpackedTimeSpan.Hours == 1L) ? "hour" : "hours");
				stringBuilder.Append(", ");
			}
			if (unpackedTimeSpan.Minutes != 0L)
			{
				stringBuilder.Append(unpackedTimeSpan.Minutes);
				stringBuilder.Append(" ");
				stringBuilder.Append((unpackedTimeSpan.Minutes == 1L) ? "minute" : "minutes");
				stringBuilder.Append(", ");
			}
			if (unpackedTimeSpan.Seconds != 0L)
			{
				stringBuilder.Append(unpackedTimeSpan.Seconds);
				stringBuilder.Append(" ");
				stringBuilder.Append((unpackedTimeSpan.Seconds == 1L) ? "second" : "seconds");
				stringBuilder.Append(", ");
			}
			if (unpackedTimeSpan.Milliseconds != 0L)
			{
				stringBuilder.Append(unpackedTimeSpan.Milliseconds);
				stringBuilder.Append(" ");
				stringBuilder.Append((unpackedTimeSpan.Milliseconds == 1L) ? "millisecond" : "milliseconds");
				stringBuilder.Append(", ");
			}
			string text = stringBuilder.ToString();
			// Removes the final ", "; at least one unit is written here because the value is at
			// least 1000.
			text = text.Remove(text.Length - 2);
			return text;
		}

		public Dictionary<string, string> ToProperties()
		{
			return new Dictionary<string, string>
			{
				{
					"Time Span",
					this.ToString()
				}
			};
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		public static TimeSpan FromJson(string jsonString)
		{
			return JsonConvert.DeserializeObject<TimeSpan>(jsonString);
		}

		/// <summary>
		/// Compares by total milliseconds; only &gt; and &lt; are declared.
		/// </summary>
		public static bool operator >(TimeSpan a, TimeSpan b)
		{
			return a.Milliseconds > b.Milliseconds;
		}

		public static bool operator <(TimeSpan a, TimeSpan b)
		{
			return a.Milliseconds < b.Milliseconds;
		}

		private ValueTuple<long, long, long, long, long> RepackToDaysHoursMinutesSecondsMilliseconds()
		{
			long days = 0L;
			long hours = 0L;
			long minutes = 0L;
			long seconds = 0L;
			long remainingMilliseconds = this.Milliseconds;
			// Works by repeated subtraction from the largest unit down; for example, 90061001 ms
			// unpacks to 1 day, 1 hour, 1 minute, 1 second and 1 millisecond.
			while (remainingMilliseconds >= 86400000L)
			{
				days += 1L;
				remainingMilliseconds -= 86400000L;
			}
			while (remainingMilliseconds >= 3600000L)
			{
				hours += 1L;
				remainingMilliseconds -= 3600000L;
			}
			while (remainingMilliseconds >= 60000L)
			{
				minutes += 1L;
				remainingMilliseconds -= 60000L;
			}
			while (remainingMilliseconds >= 1000L)
			{
				seconds += 1L;
				remainingMilliseconds -= 1000L;
			}
			return new ValueTuple<long, long, long, long, long>(days, hours, minutes, seconds, remainingMilliseconds);
		}
	}
}
