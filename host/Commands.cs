// The host's typed commands: what a user does to the game, and what the screen holds.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Commands {
	public static void Run(string line) {
		string[] words = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
		string rest = words.Length > 1 ? words[1] : "";
		switch (words[0]) {
			case "key":
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
				Input.SetKey(key, true);
				Engine.Frame();
				Input.SetKey(key, false);
				Engine.Frame();
				Engine.Frame();
				break;
			case "mouse":
				Input.MoveMouse(Point(rest));
				Engine.Frame();
				break;
			case "click":
				string[] parts = rest.Split(' ');
				int button = parts.Length > 2 ? int.Parse(parts[2]) : 0;
				Input.MoveMouse(Point(rest));
				Input.SetMouseButton(button, true);
				Engine.Frame();
				Input.SetMouseButton(button, false);
				Engine.Frame();
				Engine.Frame();
				break;
			case "ngui":
				UICamera.Click(Find(rest));
				Engine.Frame();
				Engine.Frame();
				break;
			case "drag":
				string[] names = rest.Split(' ');
				UICamera.DragDrop(Find(names[0]), Find(names[1]));
				Engine.Frame();
				Engine.Frame();
				break;
			case "hover":
				UICamera.Hover(Find(rest));
				Engine.Frame();
				break;
			case "button":
				GUI.Press(rest);
				Engine.Frame();
				Engine.Frame();
				break;
			case "wait":
				Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
				break;
			case "show":
				Show();
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				throw new ArgumentException("unknown command " + words[0]);
		}
	}

	static GameObject Find(string name) {
		GameObject go = GameObject.Find(name);
		if (go == null) throw new ArgumentException("no active object named " + name);
		return go;
	}

	static Vector3 Point(string text) {
		string[] p = text.Split(' ');
		return new Vector3(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture), 0);
	}

	public static void Show() {
		Console.WriteLine("scene: " + Engine.LoadedScene);
		string last = null;
		foreach (string shown in GUI.LastFrame) {
			if (shown != last) Console.WriteLine("  " + shown);
			last = shown;
		}
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			if (label.enabled && label.text != "") Console.WriteLine("  label " + label.name + ": " + label.text);
		foreach (UIButton b in UnityEngine.Object.FindObjectsOfType<UIButton>())
			Console.WriteLine("  ngui button " + b.name + (b.isEnabled ? "" : " (disabled)"));
		if (BattleManager.Instance == null) return;
		Console.WriteLine("  round " + BattleManager.Instance.Rounds + ", " + BattleManager.Instance.Phase);
		foreach (ShipInfo s in UnityEngine.Object.FindObjectsOfType<ShipInfo>().Where(s => !s.IsProxy))
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  ship {0} \"{1}\" faction {2} at ({3:0.#}, {4:0.#}, {5:0.#}) health {6:0.#}/{7}{8}",
				s.name, s.ShipName, s.Faction, s.transform.position.x, s.transform.position.y, s.transform.position.z, s.LifePoints, s.MaxLifePoints, s.IsAlive ? "" : " hulk"));
	}
}
