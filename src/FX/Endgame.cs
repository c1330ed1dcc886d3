/*
 * Plays the end-of-campaign slideshow, choosing images by which campaign hubs were completed.
 * Start loads the text asset and the completed-hub list. After a one-second wait it shows the
 * first image with a completed prerequisite hub. Each shown image puts its text in one of four
 * corner labels and reveals the proceed button three seconds later. Proceeding spawns a fader;
 * when the fade finishes, the current image's leadsTo names are followed to the next qualifying
 * image. When none qualifies, the autosave is deleted, the campaign is cleared and the credit roll
 * loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// hubPrequisite is satisfied by any one completed hub. leadsTo holds image names that are tried in
/// order as successors.
/// </summary>
[System.Serializable]
public class EndgameImageData
{
    /// <summary>
    /// The enum value is cast to an index into descriptionLabels, so the labels must be assigned in
    /// this same order.
    /// </summary>
    public enum EndgameTextPosition
    {
        LowerLeft,
        UpperLeft,
        UpperRight,
        LowerRight
    }
    
    public string name;
    public string description;
    public int[] hubPrequisite;
    public Texture2D image;
    public int textId;
    public EndgameTextPosition descriptionPosition;
    public string[] leadsTo;
}

public class Endgame : MonoBehaviour
{
    public TextAsset endgameText;
    public EndgameImageData[] images;
    public UITexture backgroundImage;
    public UILabel[] descriptionLabels;
    public GameObject proceedButton;
    public GameObject blackFader;

    /// <summary>
    /// Index into images of the shown image; -1 means none.
    /// </summary>
    int currentImage = -1;
    /// <summary>
    /// Index of the label used by the last configured image, so NextImage can hide it.
    /// </summary>
    int textIdx;
    List<int> hubs;
    TextRepository strings;
    CameraFader fader;

    void Awake()
    {
        // The button stays hidden until an image has been configured and its delay has passed.
        proceedButton.SetActive(false);
    }

    IEnumerator Start()
    {
        strings = new TextRepository();
        strings.LoadFromAsset(endgameText);
        hubs = Manager<GlobalData>.Instance.ActiveCampaign.CompletedHubs;
        foreach (int hub in hubs)
            Debug.Log("Completed hub " + hub);

        yield return new WaitForSeconds(1);

        // FindFirstImage also configures the image it returns.
        currentImage = FindFirstImage();

        yield return new WaitForSeconds(1);
    }

    public void OnProceed()
    {
        proceedButton.SetActive(false);

        GameObject fader = (GameObject)Object.Instantiate(blackFader);
        this.fader = fader.GetComponent<CameraFader>();
        this.fader.FadeTime = 2.0f;
        this.fader.ManualFadein = true;
        // With ManualFadein set, the fader waits for StartManualFadein. OnFadeComplete swaps the
        // image while the screen is dark and then calls it.
        this.fader.OnFadeComplete += OnFadeComplete;
    }

    bool NextImage()
    {
        UILabel label = descriptionLabels[textIdx];
        label.gameObject.SetActive(false);
        // Returns false when no successor qualifies; in that case the previous image stays
        // configured.
        currentImage = FindNextImage(currentImage);
        if (currentImage == -1)
            return false;
        return true;
    }

    void OnFadeComplete()
    {
        if (!NextImage())
        {
            Manager<GlobalData>.Instance.DeleteAutosave();
            // let go of campaign
            Manager<GlobalData>.Instance.ActiveCampaign = null;
            Application.LoadLevel("creditroll");
        }
        // This runs on both paths, including right after the credit roll has been requested.
        fader.StartManualFadein();
    }

    int FindFirstImage()
    {
        for (int i = 0; i < images.Length; i++)
        {
            // Images are checked in array order. For example, with hubs {1}, images[0] requiring
            // {3} and images[1] requiring {1}, index 1 is chosen.
            foreach (int hub in images[i].hubPrequisite)
            {
                if (hubs.Contains(hub))
                {
                    ConfigureImage(images[i]);
                    return i;
                }
            }
        }

        return -1;
    }

    int FindNextImage(int startImage)
    {
        int id = -1;

        var foundImage = images[startImage];

        // The id check ends the outer loop once the inner break has found a match, so earlier
        // leadsTo entries take priority.
        for (int j = 0; j < foundImage.leadsTo.Length && id == -1; j++)
        {
            // Takes the first image whose name matches; a name with no match gives null here.
            EndgameImageData found = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(images, x => x.name == foundImage.leadsTo[j]));
            foreach (int hub in found.hubPrequisite)
            {
                if (hubs.Contains(hub))
                {
                    // The index is found by reference so it can become currentImage for the next
                    // step.
                    id = System.Array.IndexOf(images, found);
                    ConfigureImage(found);
                    break;
                }
            }
        }

        return id;
    }

    void ConfigureImage(EndgameImageData imageData)
    {

        // Every label is cleared and hidden so that only the chosen corner shows text.
        for (int i = 0; i < descriptionLabels.Length; i++)
        {
            descriptionLabels[i].text = string.Empty;
            descriptionLabels[i].gameObject.SetActive(false);
        }

        if (imageData != null)
        {
            textIdx = (int)imageData.descriptionPosition;
            descriptionLabels[textIdx].gameObject.SetActive(true);
            descriptionLabels[textIdx].text = strings.GetString(imageData.textId);
            backgroundImage.mainTexture = imageData.image;
        }

        // Each configured image hides the proceed button and shows it again after three seconds.
        StartCoroutine(_Button());
    }

    IEnumerator _Button()
    {
        proceedButton.gameObject.SetActive(false);
        yield return new WaitForSeconds(3);
        proceedButton.gameObject.SetActive(true);
    }

    IEnumerator _FadeInImage()
    {
        backgroundImage.color = Color.black;
        // Raises alpha by the frame time until it passes 1, so the fade takes about one second
        // whatever the frame rate. The colour is then set fully opaque.
        for (float t = 0; t <= 1.0F; t += Time.deltaTime)
        {
            backgroundImage.color = new Color(1, 1, 1, t);
            yield return new WaitForEndOfFrame();
        }
        backgroundImage.color = Color.white;
    }

    IEnumerator _FadeInText(UILabel label)
    {
        // Same one-second alpha ramp as _FadeInImage, applied to a label.
        label.color = new Color(1, 1, 1, 0);
        for (float t = 0; t <= 1.0F; t += Time.deltaTime)
        {
            label.color = new Color(1, 1, 1, t);
            yield return new WaitForEndOfFrame();
        }
        label.color = Color.white;
    }
}
