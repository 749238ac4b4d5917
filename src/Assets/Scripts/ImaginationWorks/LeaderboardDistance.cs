/// <summary>
/// Shows each leaderboard value, a boxed long of meters, as kilometers and meters: 12345 becomes
/// "12km 345m".
/// </summary>
public class LeaderboardDistance : Leaderboard
{
	protected override string FormatValue(object value)
	{
		long distance = (long)value;
		long km = distance / 1000;
		long meter = distance % 1000;
		return km.ToString() + "km " + meter.ToString() + "m";
	}
}
