/*
 * Represents a span between two instants with Start strictly before End. It can split that span
 * into evenly spaced instants, which SunPath uses as sampling times.
 */
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace NextDesignerNature
{
	public class TimeInterval : IJsonConvertable
	{
		public DateTime Start { get; }

		public DateTime End { get; }

		[JsonConstructor]
		public TimeInterval(DateTime start, DateTime end)
		{
			// Equal instants are rejected as well, so the span is never zero.
			if (end <= start)
			{
				throw new ArgumentException("Start should be before end for TimeInterval");
			}
			this.Start = start;
			this.End = end;
		}

		public override string ToString()
		{
			return string.Format("Start: {0}, End: {1}", this.Start, this.End);
		}

		public Dictionary<string, string> ToProperties()
		{
			return new Dictionary<string, string>
			{
				{
					"Start",
					string.Format("{0}", this.Start)
				},
				{
					"End",
					string.Format("{0}", this.End)
				}
			};
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		public static TimeInterval FromJson(string jsonString)
		{
			return JsonConvert.DeserializeObject<TimeInterval>(jsonString);
		}

		public TimeInterval Clone()
		{
			return new TimeInterval(this.Start, this.End);
		}

		public TimeSpan GetTimeSpan()
		{
			// The long cast truncates any fractional milliseconds.
			return new TimeSpan((long)(this.End - this.Start).TotalMilliseconds);
		}

		public List<DateTime> DivideByTimeSpan(TimeSpan timeSpan)
		{
			if (timeSpan.Milliseconds <= 0L)
			{
				throw new ArgumentException("Cannot divide TimeInterval with TimeSpan with 0 milliseconds or less");
			}
			List<DateTime> list = new List<DateTime>();
			// Steps from Start and stops once past End, giving floor(span / step) + 1 instants; a
			// 10 s span with a 4 s step gives 0, 4 and 8 s.
			for (DateTime dateTime = this.Start; dateTime <= this.End; dateTime = dateTime.AddMilliseconds((double)timeSpan.Milliseconds))
			{
				list.Add(dateTime);
			}
			return list;
		}
	}
}
