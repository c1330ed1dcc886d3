/*
 * Plays a teaser of up to four camera shots picked by toggles. GO starts _Play, which resets the
 * scene objects through Start and then runs Shot1 to Shot4 in order. A shot does nothing when its
 * toggle is off. The shots share the raiders, the camera and the ambient light, so each shot sets
 * what it needs and restores the default ambient colour when it finishes.
 */
using UnityEngine;
using FluffyUnderware.Curvy;
using System.Collections;

public class TeaserController : MonoBehaviour
{
    /// <summary>
    /// Toggles edited in OnGUI that choose which shots _Play runs.
    /// </summary>
    public bool shot1;
    public bool shot2;
    public bool shot3;
    public bool shot4;

    public FluffyUnderware.Curvy.FollowSpline raider1;
    public FluffyUnderware.Curvy.FollowSpline raider2;
    public FluffyUnderware.Curvy.FollowSpline cameraTarget;
    public FluffyUnderware.Curvy.Examples.FollowSplineAndLookAt cameraSpline;
    public Transform cameraTargetObject;

    //
    // shot 2 - the raiders entering cold heart system
    //
    public Color shot2AmbientColor;
    public float raiderSpeedShot2;
    public CurvySpline raider1Shot2;
    public CurvySpline raider2Shot2;

    //
    // shot 3 - the flyby of the asteroid/clutter fields
    //
    public Color shot3AmbientColor;
    public CurvySpline cameraShot3;
    public CurvySpline raider1Shot3;
    public CurvySpline raider2Shot3;
    public CurvySpline cameraTargetShot3;
    public float cameraShot3Speed;
    public float raiderSpeedShot3;
    public GameObject shot3Asteroids;

    //
    // shot 4 - clutter/sentinel
    //
    public Color shot4AmbientColor;
    public CurvySpline raider1Shot4;
    public CurvySpline raider2Shot4;
    public float raiderSpeedShot4;
    /// <summary>
    /// Cached from the sentinel's renderer in Shot4, before SetSentinelEyes and _Blink use them.
    /// </summary>
    Material backEyeMaterial;
    Material frontEyeMaterial;
    public Color eyeOffColor;
    public Color eyeOnColor;
    public GameObject sentinel;
    public Transform shot4CameraNode;
    public GameObject shot4Asteroids;


    /// <summary>
    /// The ambient light at scene load, restored after each shot.
    /// </summary>
    private Color defaultAmbientColor;

    private bool isRunning;
    /// <summary>
    /// Seconds counted while isRunning is true; reset to zero on each GO.
    /// </summary>
    float timer;


    private void Awake()
    {
        // Sets the world location in Awake, ahead of Start methods such as Sun's, which builds its
        // light direction from it.
        Manager<GlobalData>.Instance.State.WorldSpaceLocation = new Vector3(-51f, 14f, -354f);

        defaultAmbientColor = RenderSettings.ambientLight;
    }


    void OnGUI()
    {

        if (!isRunning)
        {
            shot1 = GUI.Toggle(new Rect(10, 100, 200, 20), shot1, "Shot 1");
            shot2 = GUI.Toggle(new Rect(10, 120, 200, 20), shot2, "Shot 2");
            shot3 = GUI.Toggle(new Rect(10, 140, 200, 20), shot3, "Shot 3");
            shot4 = GUI.Toggle(new Rect(10, 160, 200, 20), shot4, "Shot 4");

            // Each press resets timer and starts a new _Play coroutine.
            if (GUI.Button(new Rect(10, 200, 80, 30), "GO!"))
            {
                timer = 0;
                StartCoroutine(_Play());
            }
        }
    }
    private void Update()
    {
        if(isRunning)
            timer += Time.deltaTime;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape quits at any time, even mid-shot.
            Application.Quit();
        }
    }

    

    private IEnumerator _Play()
    {
        
        // Runs the Start reset again, so objects shown by an earlier play are hidden before the
        // shots begin.
        yield return Start();

        yield return StartCoroutine(Shot1());
        yield return StartCoroutine(Shot2());
        yield return StartCoroutine(Shot3());
        yield return StartCoroutine(Shot4());
    }

    /// <summary>
    /// Declared as an IEnumerator, Start is run by Unity as a coroutine when the scene starts. It
    /// hides the sentinel, the raiders and both asteroid groups, then waits two frames.
    /// </summary>
    IEnumerator Start()
    {
        sentinel.SetActive(false);
        raider1.gameObject.SetActive(false);
        raider2.gameObject.SetActive(false);
        shot3Asteroids.SetActive(false);
        shot4Asteroids.SetActive(false);
        
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
       
    }

    private IEnumerator Shot1()
    {
        if(shot1)
        {
            isRunning = true;
            yield return new WaitForEndOfFrame();

            Debug.Log("shot 1");
            
            Camera.main.GetComponent<Animation>().Play("TeaserCameraShot1");
            // Shot 1 uses only the camera's TeaserCameraShot1 clip and lasts a fixed 7.5 seconds.
            yield return new WaitForSeconds(7.5f);
            isRunning = false;
        }

    }

    private IEnumerator Shot2()
    {

        if(shot2)
        {
            isRunning = true;
            // change ambient light
            RenderSettings.ambientLight = shot2AmbientColor;

            yield return new WaitForEndOfFrame();


            Debug.Log("shot 2");

            raider1.gameObject.SetActive(true);
            raider2.gameObject.SetActive(true);

            raider1.Spline = raider1Shot2;
            raider2.Spline = raider2Shot2;

            raider1.Speed = raiderSpeedShot2;
            raider2.Speed = raiderSpeedShot2;

            // Both raiders restart at Position 0 on their new splines as the camera clip begins.
            raider1.Position = 0;
            raider2.Position = 0;
            Camera.main.GetComponent<Animation>().Play("TeaserCameraShot2");
            yield return new WaitForSeconds(6f);
            isRunning = false;

            RenderSettings.ambientLight = defaultAmbientColor;
            
        }
    }

    private IEnumerator Shot3()
    {
        if(shot3)
        {
            isRunning = true;
            yield return new WaitForEndOfFrame();

            Debug.Log("shot 3");

            shot3Asteroids.SetActive(true);
            raider1.gameObject.SetActive(true);
            raider2.gameObject.SetActive(true);

            // The camera target and the camera now follow their shot 3 splines, and the camera
            // looks at cameraTargetObject.
            cameraTarget.Spline = cameraTargetShot3;
            cameraTarget.Speed = cameraShot3Speed;
            Debug.Log(cameraTarget.Speed);
            cameraSpline.Spline = cameraShot3;
            cameraSpline.LookAtTarget = cameraTargetObject;

            // The raiders are scaled up fivefold for this shot; Shot4 sets them back to 1.
            raider1.transform.localScale = new Vector3(5f, 5f, 5f);
            raider2.transform.localScale = new Vector3(5f, 5f, 5f);

            raider1.Spline = raider1Shot3;
            raider2.Spline = raider2Shot3;

            raider1.Speed = raiderSpeedShot3;
            raider2.Speed = raiderSpeedShot3;

            RenderSettings.ambientLight = shot3AmbientColor;

            // The shot ends only when cameraTarget's Position reaches 1.0, checked every 0.1 s,
            // with no time limit.
            while(cameraTarget.Position < 1.0f)
            {
                yield return new WaitForSeconds(0.1f);
            }
            RenderSettings.ambientLight = defaultAmbientColor;
            isRunning = false;

        }
    }

    private IEnumerator Shot4()
    {
        if(shot4)
        {
            isRunning = true;
            yield return new WaitForEndOfFrame();
            // change ambient light
            RenderSettings.ambientLight = shot4AmbientColor;
            shot4Asteroids.SetActive(true);

			
            // Clears Shot3's spline and look-at target so the camera can be parented to
            // shot4CameraNode below.
            cameraSpline.Spline = null;
            cameraSpline.LookAtTarget = null;
            
            Debug.Log("shot 4");

            raider1.gameObject.SetActive(true);
            raider2.gameObject.SetActive(true);

            raider1.transform.localScale = new Vector3(1f, 1f, 1f);
            raider2.transform.localScale = new Vector3(1f, 1f, 1f);

            raider1.Spline = raider1Shot4;
            raider2.Spline = raider2Shot4;

            raider1.Speed = raiderSpeedShot4;
            raider2.Speed = raiderSpeedShot4;
            sentinel.SetActive(true);
            yield return new WaitForEndOfFrame();
            Camera.main.transform.parent = shot4CameraNode;
            Camera.main.transform.localPosition = Vector3.zero;
            // The camera sits at the node's origin, facing along the node's local -Z.
            Camera.main.transform.localRotation = Quaternion.LookRotation(Vector3.back);
            Debug.Log(Camera.main.transform.root.name);
            // Material slots 1 and 2 of the sentinel's first child SkinnedMeshRenderer are used as
            // the back and front eyes.
            backEyeMaterial = sentinel.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials[1];
            frontEyeMaterial = sentinel.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials[2];
            SetSentinelEyes(eyeOffColor);
            // The eyes start off; the back eye blinks at 6.5 s, the front eye at 8.7 s, and the
            // shot ends at about 13.2 s.
            yield return new WaitForSeconds(6.5f);
            StartCoroutine(_Blink(backEyeMaterial));
            yield return new WaitForSeconds(2.2f);
            StartCoroutine(_Blink(frontEyeMaterial));
            yield return new WaitForSeconds(4.5f);


            
            RenderSettings.ambientLight = defaultAmbientColor;
            isRunning = false;
        }
    }
    /// <summary>
    /// Flashes the material on and off three times, with a longer final pause (0.85 s in all), and
    /// leaves it on. It is started without being awaited, so it runs alongside Shot4's own waits.
    /// </summary>
    IEnumerator _Blink(Material mat)
    {

        mat.color = eyeOnColor;
        yield return new WaitForSeconds(0.1f);
        
        mat.color = eyeOffColor;
        yield return new WaitForSeconds(0.1f);

        mat.color = eyeOnColor;
        yield return new WaitForSeconds(0.1f);

        mat.color = eyeOffColor;
        yield return new WaitForSeconds(0.1f);

        mat.color = eyeOnColor;
        yield return new WaitForSeconds(0.2f);

        mat.color = eyeOffColor;
        yield return new WaitForSeconds(0.25f);

        mat.color = eyeOnColor;

    }
    /// <summary>
    /// Sets both eye materials to one colour; Shot4 must have cached them first.
    /// </summary>
    void SetSentinelEyes(Color mainColor)
    {
        backEyeMaterial.color = mainColor;
        frontEyeMaterial.color = mainColor;

    }
}
