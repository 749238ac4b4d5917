/*
 * Wraps one stat dictionary in typed int properties; reads go through SSTools.GetDictInt, and
 * writes store an int under the same key, changing the dictionary the Profile holds.
 */
using System.Collections;

// The counters of one game, kept in a dictionary of the profile (the server sums them into leaderboards).
public class Stats {

	private IDictionary _dict;

	public Stats(IDictionary dict) {
		// The dictionary is kept, not copied, so two Stats over one entry see each other's
		// changes.
		_dict = dict;
	}

	public IDictionary StatDict { get { return _dict; } }

	/// <summary>
	/// Each setter replaces whatever value the key held, even a long read back from JSON, with an
	/// int.
	/// </summary>
	public int XP { get { return Get("xp"); } set { _dict["xp"] = value; } }
	public int Distance { get { return Get("distance"); } set { _dict["distance"] = value; } }
	public int PlayTime { get { return Get("playtime"); } set { _dict["playtime"] = value; } }
	public int GameCount { get { return Get("gamecount"); } set { _dict["gamecount"] = value; } }
	public int BusPassengers { get { return Get("buspassengers"); } set { _dict["buspassengers"] = value; } }
	public int TaxiPassengers { get { return Get("taxipassengers"); } set { _dict["taxipassengers"] = value; } }
	public int CrashCount { get { return Get("crashcount"); } set { _dict["crashcount"] = value; } }
	public int Photos { get { return Get("photos"); } set { _dict["photos"] = value; } }

	private int Get(string key) {
		return SSTools.GetDictInt(key, _dict);
	}
}
