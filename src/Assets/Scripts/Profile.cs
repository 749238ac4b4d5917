/*
 * Holds the player's identity fields and a queue of per-game stat dictionaries, each wrapped on
 * demand in a Stats object that writes into the same dictionary.
 */
using System.Collections;
using System.Collections.Generic;

// The player's server profile and the stats of the games not yet sent to the server.
public class Profile {

	public int ID { get; set; }
	public string Name { get; set; }
	public string UniqueId { get; set; }
	public string Token { get; set; }
	public string SaveKey { get; set; }
	public bool Saved { get; set; }
	public IList Stats { get; set; }

	public Profile() {
		Name = "Player";
		Stats = new List<object>();
	}

	public global::Stats AddStats() {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		// Every counter starts at 0, so a fresh game's entry holds all eight keys.
		foreach (string key in new string[] { "xp", "distance", "playtime", "gamecount", "buspassengers", "taxipassengers", "crashcount", "photos" })
			dict[key] = 0;
		Stats.Add(dict);
		return new global::Stats(dict);
	}

	public global::Stats GetNextStats() {
		// The oldest entry comes first, and an empty queue gives null.
		return Stats.Count > 0 ? new global::Stats(Stats[0] as IDictionary) : null;
	}

	public void RemoveStats(global::Stats s) {
		// Removes by the wrapped dictionary, so it works with any Stats built over that same
		// entry.
		Stats.Remove(s.StatDict);
	}
}
