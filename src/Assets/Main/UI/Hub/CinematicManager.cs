/*
 * Plays an intro of three captioned images. Start fades to black, then for each image waits three
 * seconds, shows a proceed button, waits for a click and fades again. Each fade's completion
 * callback swaps in the next image and caption; after the third image, the next completion loads
 * the hub level instead. The waiting flag is shared by the coroutine, the click handler and the
 * fade callback to pass control between them.
 */
using UnityEngine;
using System.Collections;

public class CinematicManager : MonoBehaviour
{
    void Awake()
    {
        introTextRepo = new TextRepository();
        introTextRepo.LoadFromAsset(text);

        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
    }
    
    IEnumerator Start()
    {
        proceedButton.SetActive(false);

        yield return new WaitForSeconds(1f);

        FadeToBlack(true);

        // OnFadeComplete clears waiting once the first image is in place.
        while (waiting)
        {
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < 3; i++)
        {
            yield return new WaitForSeconds(3f);

            waiting = true;

            proceedButton.SetActive(true);

            while (waiting)
            {
                yield return new WaitForEndOfFrame();
            }

            // The fourth and last fade does not request a manual fade-in, because its completion
            // loads the hub instead of showing an image.
            FadeToBlack(i == 2 ? false : true);
        }
    }

    public void OnClickProceed()
    {
        waiting = false;
        proceedButton.SetActive(false);
    }

    void FadeToBlack(bool manualFadeIn)
    {
        GameObject go = (GameObject.Instantiate(blackFader) as GameObject);
        fader = go.GetComponent<CameraFader>();
        fader.ManualFadein = manualFadeIn;
        fader.FadeTime = 2f;

        waiting = true;
        fader.OnFadeComplete += OnFadeComplete;
    }

    void OnFadeComplete()
    {
        if (imageIndex < 3)
        {
            background.mainTexture = images[imageIndex];

            fader.StartManualFadein();

            foreach (UILabel currentLabel in label)
            {
                currentLabel.text = string.Empty;
                currentLabel.gameObject.SetActive(false);
            }

            label[imageIndex].gameObject.SetActive(true);
            // Caption ids start at 1, so image 0 is paired with string 1.
            label[imageIndex].text = introTextRepo.GetString(imageIndex + 1);



            imageIndex++;
            waiting = false;
        }
        else
        {
            fader.FadeTime = 0.5f;
            fader.Message = generalStrings.GetString(33);
            Application.LoadLevel("hub");
        }
    }

    public UITexture background;
    public GameObject proceedButton;
    public GameObject blackFader;
    public TextAsset text;
    public Texture2D[] images;
    public UILabel[] label;

    bool proceed;
    bool waiting;

    private TextRepository introTextRepo;
    private TextRepository generalStrings;


    private CameraFader fader;
    private int imageIndex;
}
