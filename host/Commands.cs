// The host's typed commands: what a user does to the game, and what the screen holds.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns one typed line into simulated input or a state report. Run splits off the first word as
/// the command and passes the rest to Point (two numbers as a screen position) or Find (an object
/// name). It then drives Input, UICamera or GUI and calls Engine.Frame so the game handles the
/// input before Run returns. Show and its helper Place print the scene, the GUI text and NGUI
/// widgets, and during a battle each ship's state. The screen coordinates that Place adds can be
/// typed back into mouse, click or drag.
/// </summary>
public static class Commands {
	public static void Run(string line) {
		// A null separator splits on whitespace, and the limit of 2 keeps the rest of the line
		// whole, so "click 10 20 1" gives "click" and "10 20 1"; a blank line leaves no words, and
		// words[0] then throws.
		string[] words = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
		string rest = words.Length > 1 ? words[1] : "";
		switch (words[0]) {
			case "key":
				// Parsing ignores case, so "key space" and "key Space" both give KeyCode.Space; an
				// unknown name throws.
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
				// An optional third word picks the mouse button, 0 when absent; Point reads only
				// the first two words.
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
				// A number as the first word selects the screen form "drag X1 Y1 X2 Y2 [button]";
				// otherwise the first two words are object names for an NGUI drag, so those names
				// cannot hold spaces.
				if (names.Length >= 4 && float.TryParse(names[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)) {
					MouseDrag(Point(rest), Point(names[2] + " " + names[3]), names.Length > 4 ? int.Parse(names[4]) : 0);
					break;
				}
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
				// The press is judged only after both frames have run; if GUI.Missed then reports
				// it, the command fails with the button's text.
				if (GUI.Missed()) throw new ArgumentException("no enabled button " + rest + " on screen");
				break;
			case "type":
				GUI.Type(rest);
				Engine.Frame();
				Engine.Frame();
				if (GUI.Missed()) throw new ArgumentException("no text field on screen");
				break;
			case "wait":
				// The invariant culture fixes the decimal point, so "wait 0.5" parses as 0.5
				// whatever the machine's locale.
				Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
				break;
			case "load":   // open a scene, as the editor does (the developer scenes)
				Application.LoadLevel(rest);
				Engine.Frame();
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

	// a mouse drag with a button held, in ten steps (the mouse axes move as Unity's, a tenth of the pixels)
	static void MouseDrag(Vector3 from, Vector3 to, int button) {
		Input.MoveMouse(from);
		Input.SetMouseButton(button, true);
		Engine.Frame();
		for (int i = 1; i <= 10; i++) {
			// Each of the ten steps is a tenth of the whole move: from (100, 100) to (300, 200)
			// the step is (20, 10), so the axes read 2 and 1 on each frame.
			Vector3 step = (to - from) / 10;
			Input.MoveMouse(from + step * i);
			Input.SetAxis("Mouse X", step.x * 0.1f);
			Input.SetAxis("Mouse Y", step.y * 0.1f);
			Engine.Frame();
		}
		Engine.Frame();
		Input.SetMouseButton(button, false);
		Engine.Frame();
		Engine.Frame();
	}

	// NAME, a path Parent/Child, or NAME#N: the Nth active object of that name (copies in a list)
	static GameObject Find(string name) {
		string[] at = name.Split('#');
		// With a # the part before it is matched against every active object's name, and the
		// number after it counts from 1: "Gun#2" takes the second match, while "#0" or a number
		// past the end gives null and the throw below.
		GameObject go = at.Length < 2 ? GameObject.Find(name) : UnityEngine.Object.FindObjectsOfType<Transform>()
			.Select(t => t.gameObject).Where(g => g.name == at[0]).ElementAtOrDefault(int.Parse(at[1]) - 1);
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
			// A line equal to the one before it is skipped, and newlines inside a line become " /
			// ", so "A\nB\n" prints as "A / B".
			if (shown != last) Console.WriteLine("  " + shown.TrimEnd('\n').Replace("\n", " / "));
			last = shown;
		}
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			if (label.enabled && label.text != "") Console.WriteLine("  label " + label.name + ": " + label.text.TrimEnd('\n').Replace("\n", " / "));
		foreach (UIButton b in UnityEngine.Object.FindObjectsOfType<UIButton>())
			Console.WriteLine("  ngui button " + b.name + (b.isEnabled ? "" : " (disabled)"));
		if (UITooltip.Text != null) Console.WriteLine("  tooltip: " + UITooltip.Text.TrimEnd('\n').Replace("\n", " / "));
		if (BattleManager.Instance == null) {
			if (Camera.main != null) Console.WriteLine("  camera at " + Place(Camera.main.transform.position, Camera.main.transform.eulerAngles.y));
			return;
		}
		ShipInfo active = BattleManager.Instance.ActiveShip;
		Console.WriteLine("  round " + BattleManager.Instance.Rounds + ", " + BattleManager.Instance.Phase + (InputManager.Instance == null ? "" : ", input " + InputManager.Instance.Context)
			+ (CameraManager.Instance == null ? "" : ", camera " + CameraManager.Instance.ActiveMode + (CameraManager.Instance.Target == null ? "" : " on " + CameraManager.Instance.Target.name))
			+ (active == null ? "" : ", active " + active.name));
		foreach (ShipInfo s in UnityEngine.Object.FindObjectsOfType<ShipInfo>().Where(s => !s.IsProxy)) {
			// in planning, a player's ship shows its orders: where its path ends (its ghost) with the heading there, and its fire mode
			bool orders = s.Faction == 0 && s.IsAlive && s.MovementAgent != null && BattleManager.Instance.Phase == BattlePhase.Planning;
			// Health shows at most one decimal, so 40 prints as "40" and 37.5 as "37.5"; shots
			// appear only once a ship has hit or missed.
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  ship {0} \"{1}\" faction {2} at {3} health {4:0.#}/{5}{6}",
				s.name, s.ShipName, s.Faction, Place(s.transform.position, s.transform.eulerAngles.y), s.LifePoints, s.MaxLifePoints, s.IsAlive ? "" : " hulk")
				+ (s.Hits + s.Misses == 0 ? "" : ", shots " + (s.Hits + s.Misses) + " (" + s.Hits + " hits)")
				+ (!orders ? "" : (s.MovementAgent.HasPath ? ", path to " + Place(s.MovementAgent.Path.EndPoint, s.MovementAgent.Path.EndOrientation().eulerAngles.y) : "")
					+ ", " + s.PendingWeaponMode + (s.PendingWeaponTarget == null ? "" : " at " + s.PendingWeaponTarget.name)));
		}
	}

	// a point in the world with a heading, and where it is on the screen (mouse coordinates) when in view
	static string Place(Vector3 p, float heading) {
		// Vector3.back has a negative z, so without a main camera no screen part is added;
		// otherwise the point must lie in front of the camera and inside the screen's pixel
		// bounds.
		Vector3 v = Camera.main == null ? Vector3.back : Camera.main.WorldToScreenPoint(p);
		return string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#}) heading {3:0}", p.x, p.y, p.z, heading)
			+ (v.z > 0 && v.x >= 0 && v.y >= 0 && v.x < Screen.width && v.y < Screen.height ? string.Format(CultureInfo.InvariantCulture, " screen {0:0} {1:0}", v.x, v.y) : "");
	}
}
