/*
 * Drives one dialog for both saving and loading. Save and Load set the header and the button
 * handler and clear the selection, then showing the dialog fetches the campaign saves and starts
 * _Populate. _Populate rebuilds the slot grid one SaveSlotWidget per shown slot, and each widget
 * reports clicks back through OnSelectSlot. The confirm handlers raise OnSaveRequest or
 * OnLoadRequest with the chosen slot number and then hide the dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SaveGameUI : MonoBehaviour
{
	public GameObject savegameSlotTemplate;
	public UILabel headerLabel;
	public UIButton loadsaveButton;
	public UILabel loadsaveButtonLabel;
	public UIScrollView scrollView;
	public UIGrid saveSlotGrid;

	private GlobalData globalData;
	private List<CampaignData> campaignSaves;
	
	private TextRepository generalStrings;
	
	private bool visible = false;
	
	public bool Visible {
		get { return visible; }
		set 
		{
			gameObject.SetActive(value);
			visible = value;
			if(value)
			{
				// The saves are fetched again on every show, so the list reflects the latest
				// files.
				campaignSaves = globalData.GetAllCampaignSaves();
				StartCoroutine(_Populate());
			}
		}
	}
	
	private bool saveMode = false;
	/// <summary>
	/// A value of -1 means no slot is chosen. OnLoad and OnSave ignore presses until OnSelectSlot
	/// sets a real number.
	/// </summary>
	private int slotIndex = -1;
	public delegate void LoadRequestDelegate(int slotNo);
	public event LoadRequestDelegate OnLoadRequest;
	public delegate void SaveRequestDelegate(int slotNo);
	public event SaveRequestDelegate OnSaveRequest;
	
	void Awake()
	{
		Initialise();
	}
	
	private void Initialise()
	{
		globalData = Manager<GlobalData>.Instance;
		
		// The repository is fetched only once, although Initialise also runs on every Save and
		// Load.
		if(generalStrings == null)
			generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
	}
	
	public void Save()
	{
		Initialise();
			
		saveMode = true;
		headerLabel.text = generalStrings.GetString(317);	// Save
		loadsaveButtonLabel.text = generalStrings.GetString(317);
		
		slotIndex = -1;
		// Clearing the handlers first keeps the previous mode's handler from also firing on the
		// shared button.
		loadsaveButton.onClick.Clear();
		loadsaveButton.onClick.Add(new EventDelegate(OnSave));		
		
		Visible = true;
	}
	
	public void Load()
	{
		Initialise();
		
		saveMode = false;
		headerLabel.text = generalStrings.GetString(318);	// Load
		loadsaveButtonLabel.text = generalStrings.GetString(318);
		
		slotIndex = -1;
		loadsaveButton.onClick.Clear();
		loadsaveButton.onClick.Add(new EventDelegate(OnLoad));
		
		Visible = true;
	}
	
	public void OnCancel()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
		Visible = false;
	}
	
	public void OnLoad()
	{
		if(slotIndex == -1)
			return;
		
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		
		// Trigger game to load
		if(OnLoadRequest != null)
			OnLoadRequest(slotIndex);
		
		Visible = false;
	}
	
	public void OnSave()
	{
		if(slotIndex == -1)
			return;
		
		// When no OnSaveRequest subscriber exists, the save is written directly to the chosen slot
		// through globalData.
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		
		// Trigger game to save
		if(OnSaveRequest != null)
			OnSaveRequest(slotIndex);
		else
			globalData.SaveCampaign(slotIndex);
		
		Visible = false;
	}
	
	public void OnSelectSlot(int id)
	{
		Debug.Log("Slot selected: " + id);
		slotIndex = id;
		loadsaveButton.isEnabled = true;
	}
	
	private IEnumerator _Populate()
	{
		scrollView.ResetPosition();
		
		yield return new WaitForEndOfFrame();
		
		foreach(Transform child in saveSlotGrid.GetChildList())
			Destroy(child.gameObject);
		
		yield return new WaitForEndOfFrame();
		
		// Slot numbers start at 1, so list entry 0 becomes slot 1 and entry 2 becomes slot 3.
		int slotNo = 1;
		
		foreach(CampaignData cd in campaignSaves)
		{
			// Save mode lists empty (null) slots so they can be written to, while load mode lists
			// only filled ones.
			if(saveMode || cd != null)
			{
				GameObject savegameSlot = NGUITools.AddChild(saveSlotGrid.gameObject, savegameSlotTemplate);
				savegameSlot.SetActive(true);
				
				SaveSlotWidget savegameSlotWidget = savegameSlot.GetComponent<SaveSlotWidget>();
				
				System.DateTime timestamp = Manager<GlobalData>.Instance.GetSavegameTimeStamp(slotNo);
				
				savegameSlotWidget.Configure(slotNo, cd, timestamp, this);
			}
			
			// The number advances even for skipped entries, so each slot keeps its position-based
			// number.
			slotNo++;
		}
		
		yield return new WaitForEndOfFrame();
		
		saveSlotGrid.Reposition();
		
		yield return new WaitForEndOfFrame();
		
		scrollView.ResetPosition();

		// In save mode the button stays disabled until a slot is picked. Load mode leaves its
		// state unchanged.
		if (saveMode)
			loadsaveButton.isEnabled = false;
	}
}
