using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class RaceTests {
	readonly ITestOutputHelper _out;
	public RaceTests(ITestOutputHelper o) { _out = o; }

	[Fact]
	public void Explore() {
		using (Play p = new Play()) {
			p.Local.XP = 600;
			p.Do("click Next", "wait 1");
			p.Find<LevelProperties>("Race").MaxMission = 3;
			_out.WriteLine(p.Do("click Cars", "wait 1", "click Car#2", "wait 0.5", "click Next", "wait 1", "click Level#2", "wait 0.5", "show"));
			_out.WriteLine(p.Do("click Mission1", "click Next", "wait 1.5", "show"));
			for (int i = 0; i < 10; i++) {
				_out.WriteLine(p.Do(i == 0 ? "axis Vertical 1" : "", "wait 2", "show"));
				var v = Object.FindObjectsOfType<TaxiInputManager>().FirstOrDefault();
				if (v) _out.WriteLine("pos " + v.transform.position + " score " + v.Score + " dist " + v.TravelDistance);
			}
			_out.WriteLine(string.Join("\n", p.Log));
		}
	}
}
