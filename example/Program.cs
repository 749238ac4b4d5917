using System;
using UnityEngine;

// The host: what the Unity player does. Builds the scenes, loads the menu and plays typed commands (see Commands).
public static class Program {
	public static void Main(string[] args) {
		string server = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PTS_SERVER") ?? "http://127.0.0.1:8080";
		Scenes.Register(server);
		Host.LoadScene("menu");
		for (int i = 0; i < 30; i++) {
			Host.Step();
			Commands.Poll();
		}
		Print(Commands.TakeNotes());
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit") {
			try {
				Print(Commands.Run(line));
			}
			catch (Exception e) {   // as the player logs a script's exception and goes on
				Debug.LogError(e.ToString());
			}
		}
	}

	static void Print(string text) {
		if (text.Length > 0)
			Console.WriteLine(text);
	}
}
