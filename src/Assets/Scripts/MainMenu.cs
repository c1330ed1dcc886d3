/*
 * Drives the title screen with Unity's immediate-mode GUI: OnGUI draws the logo and, depending on
 * the current view, either the main buttons or the difficulty choice. Clicks go through
 * SelectOption, which plays a sound, records the choice in _lastSelected and calls ActivateOption.
 * Most choices end in the StartFade coroutine, which slides the panels away, spawns a fader and
 * calls OnFade when the fade finishes. OnFade then reads _lastSelected to pick the scene to load
 * or to quit. Confirmation and new-campaign steps run as coroutines that poll dialog results or
 * panel state, and the load dialog comes back in through saveGameUI_OnLoadRequest.
 */
using UnityEngine;
using System;
using System.Collections;

public class MainMenu : MonoBehaviour {

	/// <summary>
	/// NewCampaign starts at 0 after None=-1; _lastSelected stays None until a choice is made, and
	/// OnFade does nothing for None.
	/// </summary>
	enum MenuOption { None=-1, NewCampaign, ResumeCampaign, Skirmish, Help, Options, DataArchives, LoadCampaign, ResumeMission, Exit };
	/// <summary>
	/// Loading has no case in OnGUI, so once StartFade sets it only the logo is drawn.
	/// </summary>
	enum MainMenuView { MainMenu, Options, Difficulty, Loading };

	public Texture2D logoTexture;
	public GUISkin skin;
	public GameObject loadingFadePrefab;
	public GameObject exitFadePrefab;
	/// <summary>
	/// These rects are in the 1920x1080 space set by GUIEx.BeginScaling, and all except exitRect
	/// are offsets from buttonPanel's position.
	/// </summary>
	public Rect resumeCampaignRect;
	public Rect loadCampaignRect;
	public Rect newCampaignRect;
	public Rect skirmiskRect;
	public Rect dataArchivesRect;
	public Rect helpRect;
	public Rect optionsRect;
	public Rect exitRect;
	public Rect difficultyLabelRect;
	public Rect easyRect;
	public Rect normalRect;
	public Rect hardRect;
	public SlidingUIPanel logoPanel;
	public SlidingUIPanel buttonPanel;
	public MainMenuOptionsHandler _options;
	public GameObject confirmPrefab;
	public GraphicsOptionsUI graphicsOptionsUI;

	/// <summary>
	/// Each dialog field is non-null only while its dialog is open, and OnGUI blocks menu input
	/// while either one is set.
	/// </summary>
	private ConfirmDialog confirmNewCampaign;
	private ConfirmDialog confirmOpenDataArchives;
	private MusicMixer musicMixer;
	private HintAgent hintAgent;

	public SaveGameUI saveGameUI;

	private bool isCampaignInProgress;
	private bool canResume;

	private TextRepository generalStrings;
	/// <summary>
	/// StartFade and OnFade read this after the fade, so it must name the final destination; the
	/// load and resume paths overwrite it with ResumeCampaign or ResumeMission.
	/// </summary>
	private MenuOption _lastSelected;

	MainMenuView view;

	public string DataArchivesURL;

	void Awake() {
		
		// Both the save dialog and the graphics options are hidden before the first OnGUI, which
		// reads graphicsOptionsUI.Visible to decide whether menu input is allowed.
		saveGameUI.Visible=false;
		graphicsOptionsUI.OnClose();
	}

	void Start () {
		saveGameUI.OnLoadRequest += new SaveGameUI.LoadRequestDelegate(saveGameUI_OnLoadRequest);
		// A GeneralStrings repository that is already registered is reused; otherwise it is loaded
		// from resources and registered so that later lookups find it.
		generalStrings=RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");
		if (generalStrings==null){
			generalStrings=new TextRepository();
			generalStrings.LoadFromResource("GeneralStrings");
			RepositoryManager<TextRepository>.Instance.RegisterRepository("GeneralStrings",generalStrings);
		}
		
		_lastSelected=MenuOption.None;

		// Music starts only if a MusicMixer object exists in the scene.
		GameObject musicMixerObject=GameObject.Find("MusicMixer");
		if (musicMixerObject!=null){
			musicMixer=musicMixerObject.GetComponent<MusicMixer>();
			musicMixer.Play(MusicTrack.Theme,false);
		}

		hintAgent=FindObjectOfType(typeof(HintAgent)) as HintAgent;
		view=MainMenuView.MainMenu;
		logoPanel.Appear(0.15f);
		buttonPanel.Appear(0.15f);
		// Both flags are read once here and gate the resume, load and skirmish buttons.
		isCampaignInProgress=Manager<GlobalData>.Instance.IsCampaignInProgress;
		canResume=Manager<GlobalData>.Instance.CanCampaignResume;
		Resources.UnloadUnusedAssets();
	}

	void OnGUI() {
		GUI.skin=skin;
		GUI.depth=1;

		GUIEx.BeginScaling(1920,1080);

		// The logo x uses integer division, so an 800-wide logo sits at (1920-800)/2=560, and its
		// y follows logoPanel so the logo slides with the panel.
		GUI.DrawTexture(new Rect((1920-logoTexture.width)/2,logoPanel.UIPosition.y,logoTexture.width,logoTexture.height),logoTexture);

		bool allowInput= (confirmNewCampaign==null) && (confirmOpenDataArchives==null) && !graphicsOptionsUI.Visible;

		switch (view){
		case MainMenuView.MainMenu:
			// Buttons stay disabled until buttonPanel has finished sliding in.
			ShowMainMenu(allowInput && buttonPanel.Visibility==SlidingPanelUIState.Visible);
			break;
		case MainMenuView.Options:
			ShowMainMenu(false);
			// In the options view the buttons are drawn but disabled, and the view returns to the
			// main menu once the options handler clears Visible.
			if (!_options.Visible){
				view=MainMenuView.MainMenu;
			}
			break;
		case MainMenuView.Difficulty:
			ShowDifficulty();
			break;
		}


		GUIEx.EndScaling();
		// This resets the disabled state set in ShowMainMenu so that it does not carry over into
		// later GUI code.
		GUI.enabled=true;
	}

	/// <summary>
	/// Rect is a struct, so the caller's rect is not changed; for example, x=100 with the panel at
	/// x=-300 draws at x=-200.
	/// </summary>
	Rect SlidingRectPosition(Rect rc, SlidingUIPanel panel){
		rc.x+=panel.UIPosition.x;
		rc.y+=panel.UIPosition.y;
		return rc;
	}

	void ShowMainMenu(bool allowInput){
		// Resume needs canResume, while load and skirmish need a campaign in progress; the & keeps
		// all of them off whenever allowInput is false.
		GUI.enabled=allowInput & canResume;
		if(GUI.Button(SlidingRectPosition(resumeCampaignRect,buttonPanel),generalStrings.GetString(100),skin.GetStyle("CampaignButton"))){
			SelectOption(MenuOption.ResumeCampaign);
		}
		GUI.enabled=allowInput & isCampaignInProgress;
		if(GUI.Button(SlidingRectPosition(loadCampaignRect,buttonPanel),generalStrings.GetString(318))){
			SelectOption(MenuOption.LoadCampaign);
		}
		GUI.enabled=allowInput & isCampaignInProgress;
		if(GUI.Button(SlidingRectPosition(skirmiskRect,buttonPanel),generalStrings.GetString(102),skin.GetStyle("SkirmishButton"))){
			SelectOption(MenuOption.Skirmish);
		}
		GUI.enabled=allowInput;
		if(GUI.Button(SlidingRectPosition(newCampaignRect,buttonPanel),generalStrings.GetString(101))){
			SelectOption(MenuOption.NewCampaign);
		}
		if(GUI.Button(SlidingRectPosition(optionsRect,buttonPanel),generalStrings.GetString(104))){
			SelectOption(MenuOption.Options);
		}
		if(GUI.Button(SlidingRectPosition(dataArchivesRect,buttonPanel),generalStrings.GetString(103))){
			SelectOption(MenuOption.DataArchives);
		}
		if(GUI.Button(SlidingRectPosition(helpRect,buttonPanel),generalStrings.GetString(105))){
			SelectOption(MenuOption.Help);
		}
		GUI.enabled=allowInput;
		// Exit is not offset by the panel, so it stays in place while the other buttons slide.
		if(GUI.Button(exitRect,generalStrings.GetString(106))){
			SelectOption(MenuOption.Exit);
		}
	}

	/// <summary>
	/// This is drawn on buttonPanel after _ShowDifficulty has slid it out and back in, and each
	/// button starts a campaign at once.
	/// </summary>
	void ShowDifficulty(){
		GUI.Label(SlidingRectPosition(difficultyLabelRect,buttonPanel),generalStrings.GetString(253));
		if(GUI.Button(SlidingRectPosition(easyRect,buttonPanel),generalStrings.GetString(250))){
			AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
			InitialiseCampaign(CampaignData.CampaignDifficulty.Easy);
		}
		if(GUI.Button(SlidingRectPosition(normalRect,buttonPanel),generalStrings.GetString(251))){
			AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
			InitialiseCampaign(CampaignData.CampaignDifficulty.Normal);
		}
		if(GUI.Button(SlidingRectPosition(hardRect,buttonPanel),generalStrings.GetString(252))){
			AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
			InitialiseCampaign(CampaignData.CampaignDifficulty.Hard);
		}
	}

	/// <summary>
	/// A null load result leaves the menu as it is. A campaign outside battle is autosaved and
	/// takes the resume-campaign path, while one saved mid-battle goes through ResumeMission, which
	/// does its own autosave.
	/// </summary>
	void saveGameUI_OnLoadRequest(int slotNo){
		Debug.Log ("load "+slotNo);
		GlobalData.Instance.State.LoadSlot=slotNo;

		CrudeProfiler.StartTiming();
		CampaignData loadedData=GlobalData.Instance.LoadCampaign(slotNo);
		if (loadedData==null){
			return;
		}
		CrudeProfiler.PrintElapsed("Load campaign");
		if (!GlobalData.Instance.ActiveCampaign.InBattle){
			GlobalData.Instance.AutoSaveCampaign();
			_lastSelected=MenuOption.ResumeCampaign;
			ActivateOption(MenuOption.ResumeCampaign);
		}else{
			_lastSelected=MenuOption.ResumeMission;
			ActivateOption(MenuOption.ResumeMission);
		}
	}

	void SelectOption(MenuOption option){
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		_lastSelected=option;
		ActivateOption(option);
	}

	void ActivateOption(MenuOption option){
		switch (option){
		case MenuOption.NewCampaign:
			StartNewCampaign();
			break;
		case MenuOption.ResumeCampaign:
			ResumeCampaign();
			// The fade starts only if a campaign is active afterwards, so a failed slot 0 load
			// leaves the player on the menu.
			if (GlobalData.Instance.ActiveCampaign!=null){
				StartCoroutine(StartFade(loadingFadePrefab,true));
			}
			break;
		case MenuOption.LoadCampaign:
			saveGameUI.Load ();
			break;
		case MenuOption.Skirmish:
			Manager<GlobalData>.Instance.State.GameType=GameType.Skirmish;
			StartCoroutine(StartFade(loadingFadePrefab,true));
			break;
		case MenuOption.DataArchives:
			StartCoroutine(_OpenDataArchives());
			break;
		case MenuOption.Options:
			_options.ShowOptions();
			// Switching the view makes OnGUI draw the buttons disabled until the options popup
			// closes.
			this.view=MainMenuView.Options;
			break;
		case MenuOption.ResumeMission:
			this.ResumeMission(true);
			StartCoroutine(StartFade(loadingFadePrefab,true));
			break;
		case MenuOption.Help:
			StartCoroutine(StartFade(loadingFadePrefab,true));
			break;
		case MenuOption.Exit:
			StartCoroutine(StartFade(exitFadePrefab,false));
			break;
		}
	}

	/// <summary>
	/// The coroutine checks every 0.1 s until the buttons are hidden, then swaps in the difficulty
	/// view and slides the same panel back in.
	/// </summary>
	IEnumerator _ShowDifficulty(){
		buttonPanel.Disappear();
		while(buttonPanel.Visibility!=SlidingPanelUIState.Hidden){
			yield return new WaitForSeconds(0.1f);
		}
		view=MainMenuView.Difficulty;
		buttonPanel.Appear();
	}

	/// <summary>
	/// Slot 0 is loaded when no campaign is active, and the method gives up if that load returns
	/// null. A campaign saved in battle is sent to ResumeMission, with _lastSelected changed so
	/// that OnFade loads battle instead of hub.
	/// </summary>
	void ResumeCampaign(){
		if (GlobalData.Instance.ActiveCampaign==null){
			CampaignData loadedData=GlobalData.Instance.LoadCampaign(0);
			if (loadedData==null){
				return;
			}
		}
		if (GlobalData.Instance.ActiveCampaign.InBattle){
			_lastSelected=MenuOption.ResumeMission;
			ResumeMission(false);
		}else{
			Manager<GlobalData>.Instance.State.GameType=GameType.Campaign;
			Manager<GlobalData>.Instance.HubStartAction=new HubStartActionInfo(HubStartAction.ResumeCampaign);
		}
	}

	/// <summary>
	/// The battle location and scenario are copied from the active campaign into State;
	/// copyToAutosave is true only on the load-dialog path.
	/// </summary>
	void ResumeMission(bool copyToAutosave){
		if (copyToAutosave){
			CrudeProfiler.StartTiming();
			GlobalData.Instance.AutoSaveCampaign();
			CrudeProfiler.PrintElapsed("Autosave");
		}
		GlobalData.Instance.State.WorldSpaceLocation=GlobalData.Instance.ActiveCampaign.InBattleWorldSpaceLocation;
		GlobalData.Instance.State.CampaignScenarioId=GlobalData.Instance.ActiveCampaign.InBattleScenarioId;
		GlobalData.Instance.State.CurrentHubScope=HubScope.MissionSelect;
		GlobalData.Instance.State.GameType=GameType.Campaign;
	}
	/// <summary>
	/// GameType is set before the confirm prompt and stays set even if the player declines.
	/// </summary>
	void StartNewCampaign(){
		Manager<GlobalData>.Instance.State.GameType=GameType.Campaign;
		if (Manager<GlobalData>.Instance.IsCampaignInProgress){
			confirmNewCampaign=ConfirmDialog.Show(confirmPrefab,generalStrings.GetString(37),generalStrings.GetString(323));
			confirmNewCampaign.useUIScaling=true;
			StartCoroutine(_ConfirmStartNewCampaign());
		}else{
			StartCoroutine(_ShowDifficulty());
		}

	}

	/// <summary>
	/// A Yes result moves on to the difficulty view, and any other result returns to the main view.
	/// The field is cleared last so that OnGUI allows input again.
	/// </summary>
	IEnumerator _ConfirmStartNewCampaign(){
		// wait for result
		while (confirmNewCampaign.Result==DialogResult.None){
			yield return new WaitForEndOfFrame();
		}
		if (confirmNewCampaign.Result==DialogResult.Yes){
			StartCoroutine(_ShowDifficulty());
			AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		}else{
			AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
			view=MainMenuView.MainMenu;
		}
		confirmNewCampaign.End();
		confirmNewCampaign=null;
	}

	/// <summary>
	/// Builds a campaign at hub 1, tier 1, with NextShipId 0 set before the starting fleet is
	/// created. It adds two characters, with valeron in crew slot 0, and three strike groups, of
	/// which only index 0 is flagged true. Because _lastSelected is still NewCampaign, OnFade loads
	/// intro.
	/// </summary>
	void InitialiseCampaign(CampaignData.CampaignDifficulty difficulty){
		GlobalData G=Manager<GlobalData>.Instance;
		CampaignData data=new CampaignData();
		data.Difficulty = difficulty;
		data.CurrentHub=1;
		data.HubTier=1;
		data.NextShipId=0;
		data.PlayerFleet=FleetUtils.CreateStartingFleet(data);
		data.CharacterList=new System.Collections.Generic.List<CharacterInstance>();
		data.CharacterList.Add(new CharacterInstance("valeron"));
		data.CharacterList.Add(new CharacterInstance("haven"));
		data.ActiveCrew[0]="valeron";
		data.StrikeGroup=new System.Collections.Generic.List<StrikeGroupInfo>();
		data.StrikeGroup.Add(new StrikeGroupInfo(0, true, new Vector3(50f,20f,-50f)));
		data.StrikeGroup.Add(new StrikeGroupInfo(1, false, new Vector3(40f,20f,-60f)));
		data.StrikeGroup.Add(new StrikeGroupInfo(2, false, new Vector3(60f,20f,-60f)));
		G.ActiveCampaign=data;
		G.AutoSaveCampaign();
		Manager<GlobalData>.Instance.HubStartAction=new HubStartActionInfo(HubStartAction.StartCampaign);
		StartCoroutine(StartFade(loadingFadePrefab,true));
	}

	IEnumerator _OpenDataArchives(){
		confirmOpenDataArchives=ConfirmDialog.Show(confirmPrefab, generalStrings.GetString(37), generalStrings.GetString(411));
		while (confirmOpenDataArchives.Result==DialogResult.None){
			yield return new WaitForEndOfFrame();
		}
		// Only a Yes opens the URL and fades to the data_archives scene; declining just closes the
		// dialog.
		if (confirmOpenDataArchives.Result==DialogResult.Yes){
			Application.OpenURL(this.DataArchivesURL);
			StartCoroutine(StartFade(loadingFadePrefab,true));
		}
		confirmOpenDataArchives.End();
		confirmOpenDataArchives=null;
	}

	/// <summary>
	/// Once buttonPanel is hidden, checked every 0.05 s, the view switches to Loading and the fader
	/// prefab, which must carry a CameraFader, is spawned. Exit passes false, so it shows no
	/// message and no hint.
	/// </summary>
	IEnumerator StartFade(GameObject fader, bool showMessage){
		logoPanel.Disappear();
		buttonPanel.Disappear();
		while(buttonPanel.Visibility!=SlidingPanelUIState.Hidden){
			yield return new WaitForSeconds(0.05f);
		}
		view=MainMenuView.Loading;
		GameObject instance=Instantiate(fader) as GameObject;
		CameraFader f=instance.GetComponent<CameraFader>();

		if (showMessage){
			f.Message=generalStrings.GetString(33);
		}else{
			f.Message=String.Empty;
		}
		if (hintAgent!=null && showMessage){
			// Lore hints are excluded for skirmish; when resuming a campaign, the minimum tier is
			// the HubTier of the campaign read again from slot 0, and otherwise it is 0.
			bool allowLore=(_lastSelected!=MenuOption.Skirmish);
			int minTier=0;
			if (_lastSelected==MenuOption.ResumeCampaign){
				CampaignData cd=Manager<GlobalData>.Instance.LoadCampaign(0);
				minTier=cd.HubTier;
			}
			f.Hint=hintAgent.GetHint(minTier, allowLore);
		}else{
			f.Hint=null;
		}
		f.OnFadeComplete=new CameraFader.OnFadeCompleteDelegate(OnFade);
	}

	/// <summary>
	/// Options, LoadCampaign and None have no case here, so a fade ending with those selected does
	/// nothing.
	/// </summary>
	void OnFade(){
		switch (_lastSelected){
		case MenuOption.NewCampaign:
			Application.LoadLevel("intro");
			break;
		case MenuOption.ResumeCampaign:
			Application.LoadLevel("hub");
			break;
		case MenuOption.Skirmish:
			Application.LoadLevel("config_skirmish");
			break;
		case MenuOption.DataArchives:
			Application.LoadLevel("data_archives");
			break;
		case MenuOption.Help:
			Application.LoadLevel("help");
			break;
		case MenuOption.ResumeMission:
			Application.LoadLevel("battle");
			break;
		case MenuOption.Exit:
			Application.Quit();
			break;
		}
	}
}
