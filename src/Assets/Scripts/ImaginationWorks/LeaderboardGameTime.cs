/*
 * Formats a boxed long second count as a time span, so 3725 becomes 01:02:05.
 */
using System;

public class LeaderboardGameTime : Leaderboard
{
	protected override string FormatValue(object value)
	{
		int seconds = (int)((long)value);
		TimeSpan tp = new TimeSpan(0, 0, seconds);
		return tp.ToString();
	}
}
