/*
 * Holds inspector-set tutorial text assets, window positions, a GUI skin and manager references,
 * plus page and shown state, and defines no behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialSystem : MonoBehaviour {

    public TextAsset[] tutorialInfo;
    public TextAsset[] tutorialInfoPC;
    public Vector2[] tutorialPosition;
    public GUISkin skin;
    public BattleManager battleManager;
    public InputManager inputManager;
    private bool _shown = false;
    private int _pageNo = 0;
    private Rect _tutRect;
    private List<string> _tutText;

}
