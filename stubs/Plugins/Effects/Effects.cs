// Stand-ins for the effect assets EffectSettings (Realistic Effects pack) and ColorCorrectionCurves (image effect): they hold values and draw nothing.
using UnityEngine;

public class EffectSettings : MonoBehaviour {
	public GameObject Target;
	public bool IsVisible = true;
}

public class ColorCorrectionCurves : MonoBehaviour {
}
