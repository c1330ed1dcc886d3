/*
 * Shows floating damage numbers that rise from a world point and fade out. Add takes a pooled or
 * new MarkerInfo from GetMarker, gives it a 2.5 second life, and during simulation also sends it
 * to RecorderAgent. Update ages each marker, moves it upward and caches its GUI-space screen
 * position. OnGUI draws each live marker as a shadowed label, unless the damage-marker config
 * setting is off. The last instance to run Awake becomes the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class DamageMarker : MonoBehaviour
{
    public static DamageMarker Instance;


    public GUISkin skin;

    public float movementSpeed = 35.0f;


    /// <summary>
    /// Created in Start, so Add relies on Start having run first.
    /// </summary>
    private List<MarkerInfo> markers;


    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        markers = new List<MarkerInfo>(25);
    }


    public void Add(Vector3 origin, float damage,float bonusDamage ,Color color)
    {
        MarkerInfo marker = GetMarker();

        // The life in seconds; alpha is clamped to this value, so a marker stays opaque until its
        // last second.
        marker.counter = 2.5f;
        marker.origin = origin;
        marker.color = color;
        // Example: damage 12.34 with bonus 3 gives "-12.3+3.0!".
        marker.text = string.Format("-{0:0.0}+{1:0.0}!", damage,bonusDamage);
        marker.offset = 0.0f;

        if (BattleManager.Instance.Phase == BattlePhase.Simulation)
        {
            RecorderAgent.Instance.RecordDamageIndicator(origin, damage, bonusDamage, color);
        }
    }

    public void Add(Vector3 origin, float damage, Color color)
    {
        MarkerInfo marker = GetMarker();

        marker.counter = 2.5f;
        marker.origin = origin;
        marker.color = color;
        marker.text = string.Format("-{0:0.0}", damage);
        marker.offset = 0.0f;

        if (BattleManager.Instance.Phase == BattlePhase.Simulation)
        {
            RecorderAgent.Instance.RecordDamageIndicator(origin, damage,0, color);
        }
    }

    /// <summary>
    /// Gets and allocates a damage marker.
    /// </summary>
    /// <returns></returns>
    private MarkerInfo GetMarker()
    {
        MarkerInfo info = null;
        int i = 0;

        // Finds the first empty or expired slot so that expired markers get reused.
        for (; i < markers.Count; i++)
        {
            if (markers[i] == null || markers[i].counter <= 0.0f)
            {
                break;
            }
        }

        // If i reached Count, every slot is still live and the list grows by one.
        if (i < markers.Count)
        {
            info = markers[i];
        }
        else
        {
            info = new MarkerInfo();
            markers.Add(info);
        }

        return info;
    }

    void Update()
    {
        for (int i = 0; i < markers.Count; i++)
        {
            // Skip nulls or used up
            if (markers[i] == null)
                continue;

            markers[i].counter = markers[i].counter - Time.deltaTime;
            markers[i].offset = markers[i].offset + Time.deltaTime * movementSpeed;

            // WorldToScreenPoint measures y from the bottom while GUI measures it from the top,
            // hence the flip below.
            Vector3 w2s = Camera.main.WorldToScreenPoint(markers[i].origin);
            w2s.y = Screen.height - w2s.y;
            markers[i].screenOrigin = w2s;
        }
    }

    void OnGUI()
    {
        if (Manager<GlobalData>.Instance.Config.ShowDamageMarkers == false)
            return;

        GUI.skin = skin;

        // Sets the draw order of these labels relative to other OnGUI scripts.
        GUI.depth = 21;
        foreach (MarkerInfo info in markers)
        {
            // Don't render nulls or counter spent/off screen values.
            if (info == null || info.counter <= 0.0f)
                continue;

            Vector3 w2s = info.screenOrigin;
            // The offset grows by movementSpeed pixels per second; at 35, a marker rises 35 pixels
            // after one second.
            w2s.y = w2s.y - info.offset;

            GUI.color = Color.black;
            // A black copy shifted by one pixel is drawn first as a drop shadow beneath the
            // coloured text.
            GUI.Label(new Rect(w2s.x + 1.0f, w2s.y + 1.0f, 80.0f, 50.0f), info.text);

            // Example: counter 0.4 gives 40% opacity.
            GUI.color = new Color(info.color.r, info.color.g, info.color.b, Mathf.Clamp(info.counter,0.0f,1.0f));
            GUI.Label(new Rect(w2s.x, w2s.y, 80.0f, 50.0f), info.text);
        }
    }



    #region MarkerInfo class
    private class MarkerInfo
    {
        public Vector3 origin;
        public Color color;
        public float offset;
        public string text;
        public float counter;
        public Vector3 screenOrigin;
    }
    #endregion
}
