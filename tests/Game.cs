// Test helper: a fresh player with the host's scenes and an empty persistent-data folder.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own temporary data folder, so saves and config from one test never reach the
/// next.
/// </summary>
public abstract class Game : IDisposable {
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected Game() {
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
		// Relative data paths resolve from here, so a test that moves the current directory does
		// not affect the next test.
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Engine.Reset();
		Scenes.Register();
	}

	// runs frames until the condition holds, failing after the given seconds
	protected static void RunUntil(Func<bool> condition, float seconds = 10) {
		// At most seconds / FrameTime frames run. The condition is checked once more afterwards,
		// so one met on the last frame still passes.
		for (int i = 0; i < seconds / Engine.FrameTime && !condition(); i++) Engine.Frame();
		Assert.True(condition(), "condition not reached in " + seconds + " s");
	}

	// the general strings, as StartUp loads them
	protected static void LoadGeneralStrings() {
		TextRepository strings = new TextRepository();
		strings.LoadFromResource("generalStrings");
		RepositoryManager<TextRepository>.Instance.RegisterRepository("generalStrings", strings);
	}

	// presses an IMGUI button by caption, as the host does
	protected static void Press(string caption) {
		GUI.Press(caption);
		Engine.Frame();
		Engine.Frame();
		Assert.False(GUI.Missed(), "no enabled button " + caption + " on screen");
	}

	protected static void Click(string objectName) {
		UICamera.Click(GameObject.Find(objectName));
		Engine.Frame();
	}

	protected static bool Shows(string line) {
		return GUI.LastFrame.Contains(line);
	}

	public void Dispose() {
		Engine.Reset();
		Directory.Delete(DataPath, true);
	}
}
