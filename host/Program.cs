// The start: loads the "startup" scene and runs the frame loop, reading typed commands one a line from
// standard input or from the file given as argument. See the README for the commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program {
	public static int Main(string[] args) {
		// The script file is read in full before the working directory moves to the executable's
		// folder, so a relative path given as argument still resolves against the caller's
		// directory.
		TextReader input = args.Length > 0 ? new StringReader(File.ReadAllText(args[0])) : Console.In;
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Scenes.Register();
		Engine.LoadScene("startup");
		string line;
		while (!Engine.QuitRequested && (line = input.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			// Noted before the command runs, so a scene change that the command causes is reported
			// once.
			string scene = Engine.LoadedScene;
			try {
				Commands.Run(line);
				if (Engine.LoadedScene != scene) Console.WriteLine("scene loaded: " + Engine.LoadedScene);
			} catch (Exception e) {
				Console.WriteLine("command failed: " + e.Message);
			}
		}
		return 0;
	}
}
