// Stand-in for the NGUI user-interface asset: widgets hold their state and draw nothing; the host's clicks, hovers and drops reach them as NGUI's events.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UIRect : MonoBehaviour {
	public float alpha = 1;
}

public class UIWidget : UIRect {
	public Color color = Color.white;
	public int width = 100, height = 100;

	public void SetDimensions(int w, int h) { width = w; height = h; }
}

public class UILabel : UIWidget {
	public string text = "";
}

public class UISprite : UIWidget {
	public string spriteName;
}

public class UITexture : UIWidget {
	public Texture mainTexture;
}

public class UIPanel : UIRect {
}

public class UIProgressBar : MonoBehaviour {
	[SerializeField] float mValue = 1;

	public float value {
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UIButton : MonoBehaviour {
	public bool isEnabled = true;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick() { if (isEnabled && enabled) EventDelegate.Execute(onClick); }
}

// a check box or, with a group, a radio button: a click checks it; checking one unchecks the rest of its group
public class UIToggle : MonoBehaviour {
	public int group;
	[SerializeField] bool mIsActive;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public bool value {
		get { return mIsActive; }
		set {
			if (value == mIsActive) return;
			if (!value && group != 0) return;
			mIsActive = value;
			if (value && group != 0)
				foreach (UIToggle other in FindObjectsOfType<UIToggle>())
					if (other != this && other.group == group && other.mIsActive) { other.mIsActive = false; EventDelegate.Execute(other.onChange); }
			EventDelegate.Execute(onChange);
		}
	}

	void OnClick() { if (enabled) value = !value; }
}

public class UIInput : MonoBehaviour {
	public string value = "";
	public bool isSelected;
}

// keeps its active children in order; nothing is laid out
public class UIGrid : MonoBehaviour {
	public bool repositionNow;

	public List<Transform> GetChildList() {
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform) if (t != null && t.gameObject.activeSelf) list.Add(t);
		return list;
	}
	public bool RemoveChild(Transform t) {
		if (t == null || t.parent != transform) return false;
		t.SetParent(null, true);
		return true;
	}
	public void Reposition() { repositionNow = false; }
}

// keeps its active children in order; repositioning stacks them top down by their widgets' heights
public class UITable : MonoBehaviour {
	public bool repositionNow;

	void Reposition() {
		repositionNow = false;
		float y = 0;
		foreach (Transform t in transform) {
			if (t == null || !t.gameObject.activeSelf) continue;
			t.localPosition = new Vector3(0, -y, t.localPosition.z);
			UIWidget w = t.GetComponent<UIWidget>();
			y += w != null ? w.height : 0;
		}
	}
	void Update() { if (repositionNow) Reposition(); }
}

public class UIScrollView : MonoBehaviour {
	public UIProgressBar verticalScrollBar;

	public void ResetPosition() { }
}

// the tooltip that NGUI shows: the text last shown, null when hidden
public class UITooltip : MonoBehaviour {
	public static string Text { get; private set; }

	public static void Show(string text) { Text = string.IsNullOrEmpty(text) ? null : text; }
	public static void Hide() { Text = null; }
}

// per-object NGUI events as delegates
public class UIEventListener : MonoBehaviour {
	public delegate void VoidDelegate(GameObject go);
	[NonSerialized] public VoidDelegate onClick;

	public static UIEventListener Get(GameObject go) {
		return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
	}
	void OnClick() { if (onClick != null) onClick(gameObject); }
}

// an item that can be dragged onto a surface (UICamera.DragDrop, the host's command, drops it); it stays where it is
public class UIDragDropItem : MonoBehaviour {
	protected virtual void OnDragDropRelease(GameObject surface) { }
	internal void Drop(GameObject surface) { OnDragDropRelease(surface); }
}

public static class NGUITools {
	// a copy of the prefab under the parent, at its origin
	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = UnityEngine.Object.Instantiate(prefab);
		if (parent != null) {
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}
	// a new object under the parent holding a T
	public static T AddChild<T>(GameObject parent) where T : Component {
		GameObject go = new GameObject(typeof(T).Name);
		if (parent != null) {
			go.transform.SetParent(parent.transform, false);
			go.layer = parent.layer;
		}
		return go.AddComponent<T>();
	}
}

[Serializable]
public class EventDelegate {
	public MonoBehaviour target;
	public string methodName;
	public delegate void Callback();
	[NonSerialized] Callback callback;

	EventDelegate() { }   // for copies of prefabs
	public EventDelegate(Callback call) { callback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public void Execute() {
		if (callback != null) callback();
		else if (target != null) {
			MethodInfo m = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m != null) m.Invoke(target, null);
			else Debug.LogError("EventDelegate: no method " + methodName + " on " + target.GetType().Name);
		}
	}
	public static void Execute(List<EventDelegate> list) {
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray()) if (d != null) d.Execute();
	}
}

public class UICamera : MonoBehaviour {
	// the NGUI object under the mouse (the host sets it, or Hover does)
	public static GameObject hoveredObject;

	// the host's click: the object gets OnClick (its buttons, toggles and listeners react), unless its button or collider is disabled
	public static void Click(GameObject go) {
		Collider collider = go.GetComponent<Collider>();
		if (collider != null && !collider.enabled) return;
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return;
		go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}
	// the host's hover: the old object gets OnHover(false)/OnTooltip(false), the new one OnHover(true)/OnTooltip(true)
	public static void Hover(GameObject go) {
		if (hoveredObject == go) return;
		GameObject old = hoveredObject;
		hoveredObject = go;
		if (old != null) {
			old.SendMessage("OnTooltip", false, SendMessageOptions.DontRequireReceiver);
			old.SendMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
		}
		if (go != null) {
			go.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnTooltip", true, SendMessageOptions.DontRequireReceiver);
		}
	}
	// the host's drag and drop: the item is released on the surface (OnDragDropRelease(surface))
	public static void DragDrop(GameObject item, GameObject surface) {
		UIDragDropItem drag = item.GetComponent<UIDragDropItem>();
		if (drag != null) drag.Drop(surface);
	}
}
