using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the example starts it, on a data folder of its own: Start() is a new start of the program on the same data.
public sealed class Play : IDisposable {
	// The game's static state as a fresh process has it.
	static readonly List<KeyValuePair<FieldInfo, object>> _statics = typeof(LocalPlayer).Assembly.GetTypes()
		.Where(t => !t.ContainsGenericParameters)
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
		.Where(f => !f.IsLiteral && !f.IsInitOnly)
		.Select(f => new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))).ToList();

	/// <summary>
	/// Each Play gets a folder of its own.
	/// </summary>
	public readonly string Data = Path.Combine(Path.GetTempPath(), "pts-test-" + Guid.NewGuid().ToString("N"));
	public readonly List<string> Log = new List<string>();

	/// <summary>
	/// Nothing answers on port 9 of the loopback, so every request fails (see ServerTests).
	/// </summary>
	public Play(string server = "http://127.0.0.1:9", bool start = true) {
		// The variable is process-wide and must be set before the game starts, which is why test
		// parallelization is off.
		Environment.SetEnvironmentVariable("PTS_DATA", Data);
		Scenes.Register(server);
		if (start)
			Start();
	}

	public void Start(string scene = "menu") {
		Host.Reset();
		// The statics are restored after Host.Reset and before the scene loads, so the scene sees
		// fresh values. Seed 1 makes random spawns repeatable.
		foreach (var s in _statics)
			s.Key.SetValue(null, s.Value);
		UnityEngine.Random.InitState(1);
		Log.Clear();
		Host.Log = Log.Add;
		Host.LoadScene(scene);
		// One second lets the scene's start-up run.
		Do("wait 1");
	}

	// Runs the example's commands, one a line; returns what they print.
	public string Do(params string[] lines) {
		// Output is one line per command, and the lines are joined with newlines.
		return string.Join("\n", lines.Select(Commands.Run));
	}

	public LocalPlayer Local { get { return LocalPlayer.Instance(); } }

	public T Find<T>(string name) where T : Component {
		// This takes the first object with that name that has the component, and throws if there
		// is none.
		return Host.SceneObjects.Where(go => go.name == name).Select(go => go.GetComponent<T>()).First(c => c != null);
	}

	public void Dispose() {
		Host.Reset();
		// A folder still in use is left behind rather than failing the test.
		try { Directory.Delete(Data, true); } catch (IOException) { }
	}
}
