using UnityEngine;

/// <summary>
/// Announces a crew member who joins: portrait and name, shown for a number of seconds.
/// </summary>
public class CrewMemberUnlockUI : MonoBehaviour
{
    public UITexture portrait;
    public UILabel nameLabel;

    float timeLeft;

    public void Show(Texture2D portraitTexture, string characterName, float seconds)
    {
        portrait.mainTexture = portraitTexture;
        nameLabel.text = characterName;
        // Show restarts the countdown even while already visible.
        timeLeft = seconds;
        gameObject.SetActive(true);
    }

    void Update()
    {
        // Counts down only while active. A duration of 0 or less hides the panel on the first
        // Update.
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            gameObject.SetActive(false);
        }
    }
}
