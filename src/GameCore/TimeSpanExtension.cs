using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace GameCore
{
	public static class TimeSpanExtension
	{
		/// <summary>
		/// Hours is the 0-23 part of the span, so whole days are dropped. Milliseconds use "D3", so
		/// 5 ms prints ".005" and 123 ms prints ".123".
		/// </summary>
		public static string ToString(this TimeSpan timeSpan, bool hours, bool minutes, bool seconds, bool millisecond, string separator = ":")
		{
			List<string> strs = new List<string>();
			if (hours)
			{
				strs.Add(timeSpan.Hours.ToString("D2"));
			}
			if (minutes)
			{
				strs.Add(timeSpan.Minutes.ToString("D2"));
			}
			if (seconds)
			{
				strs.Add(timeSpan.Seconds.ToString("D2"));
			}
			var text = string.Join(separator, strs.ToArray());
			if (millisecond)
			{
				text += "." + timeSpan.Milliseconds.ToString("D3");
			}
			return text;
		}
	}
}
