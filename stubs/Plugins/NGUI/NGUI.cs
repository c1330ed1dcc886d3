// Stand-in for the NGUI user-interface asset: widgets hold their state and draw nothing; a click on an
// object (UICamera.Click, the host's command) sends it OnClick as NGUI does.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UIRect : MonoBehaviour {
	public float alpha = 1;
}

public class UIWidget : UIRect {
	public Color color = Color.white;
	public int width = 100, height = 30, depth;
}

public class UILabel : UIWidget {
	public string text = "";
}

public class UIButton : MonoBehaviour {
	public bool isEnabled = true;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick() { if (isEnabled) EventDelegate.Execute(onClick); }
}

public class UIInput : MonoBehaviour {
	public string value = "";
	public bool isSelected;
}

public class EventDelegate {
	public MonoBehaviour target;
	public string methodName;
	public delegate void Callback();
	Callback callback;

	public EventDelegate(Callback call) { callback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public void Execute() {
		if (callback != null) callback();
		else if (target != null) {
			MethodInfo m = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) m.Invoke(target, null);
		}
	}
	public static void Execute(List<EventDelegate> list) {
		foreach (EventDelegate d in list.ToArray()) d.Execute();
	}
}

public class UICamera : MonoBehaviour {
	// the host's click: the object gets OnClick, unless its button is disabled
	public static void Click(GameObject go) {
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return;
		go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}
}
