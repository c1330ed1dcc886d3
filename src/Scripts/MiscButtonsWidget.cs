using UnityEngine;

/// <summary>
/// The buttons shown while placing fleets on the skirmish set-up screen: proceed (when every ship is well
/// placed), raise or lower the selected ship, and quit to the main menu.
/// </summary>
public class MiscButtonsWidget : MonoBehaviour
{

	public UIButton proceedButton;
	public UIButton raiseButton;
	public UIButton lowerButton;
	public UIButton quitButton;

	SkirmishUI skirmishUI;
	bool allowProceed;
	bool initialised;

	/// <summary>
	/// Whether the set-up may go on; SkirmishUI sets it from the ships' positions.
	/// </summary>
	public bool AllowProceed
	{
		get { return allowProceed; }
		set
		{
			allowProceed = value;
			proceedButton.isEnabled = value;
		}
	}

	public void Show()
	{
		Initialise();
		gameObject.SetActive(true);
		proceedButton.isEnabled = allowProceed;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void OnClickProceed()
	{
		if (!allowProceed)
		{
			return;
		}
		skirmishUI.OnProceed();
	}

	public void OnClickRaise()
	{
		skirmishUI.OnClickUp();
	}

	public void OnClickLower()
	{
		skirmishUI.OnClickDown();
	}

	public void OnClickQuit()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
		skirmishUI.ReturnToMenu();
	}

	void Initialise()
	{
		if (initialised)
		{
			return;
		}
		initialised = true;
		skirmishUI = FindObjectOfType<SkirmishUI>();
		proceedButton.onClick.Add(new EventDelegate(OnClickProceed));
		raiseButton.onClick.Add(new EventDelegate(OnClickRaise));
		lowerButton.onClick.Add(new EventDelegate(OnClickLower));
		quitButton.onClick.Add(new EventDelegate(OnClickQuit));
	}
}
