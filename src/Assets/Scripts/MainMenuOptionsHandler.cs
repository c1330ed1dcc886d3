/*
 * Opens the options popup when MainMenu calls ShowOptions or when Escape is released, and handles
 * its two entries through PubSub events subscribed in Start. Visible stays true from opening until
 * the close event, and MainMenu watches it to leave its options view.
 */
using System;
using UnityEngine;

public class MainMenuOptionsHandler : EventReceiverBehaviour {
	public GameObject optionsPrefab;
	public IMainMenuOptionValidateInvokeCallback StartOptionsCheck;
	public GraphicsOptionsUI graphicsOptionsUI;

	private Options _options;
	private TextRepository generalStrings;

	public bool Visible {
		get;
		set;
	}

	// Use this for initialization
	void Start () {
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnCloseOptions, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnOptionSelected, this);
		generalStrings=RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
		graphicsOptionsUI.Hide();
	}

	void OnDestroy() {
		if (Manager<PubSub>.Exists) {
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}

	// Update is called once per frame
	void Update () {
		// Escape opens options only while none are showing, and StartOptionsCheck, when set, can
		// veto it.
		if (!Visible && Input.GetKeyUp(KeyCode.Escape)) {
			bool allowShow = true;
			if (this.StartOptionsCheck != null) {
				allowShow = this.StartOptionsCheck.RequestStartOptions();
			}
			if (allowShow){
				AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
				ShowOptions();
			}
		}
	}

	public void ShowOptions(){
		this.Visible=true;
		GameObject instance=Instantiate(optionsPrefab) as GameObject;
		_options=instance.GetComponent<Options>();
		// Entry ids 0 and 1 must match the cases in OnOptionSelected.
		_options.AddMenuOption(0,generalStrings.GetString(131));
		_options.AddMenuOption(1,"Graphics Options");
		_options.ShowDoneButton=true;
	}

    public override void OnOptionSelected(int optionId) {
        switch (optionId){
            case 0: // Reset tutorial hints
                Manager<GlobalData>.Instance.TutorialStatus.Reset();
                Manager<GlobalData>.Instance.SaveTutorialState();
				// The popup stays open and shows a confirmation message.
				_options.Message=generalStrings.GetString(207);
                break;
            case 1: // Graphics Options
				ShowGraphicsOptions();
                break;
        }
	}

    public override void OnCloseOptions() {
		this.Visible=false;
		this._options=null;
	}

	/// <summary>
	/// The popup is closed before the graphics options are shown, and any exception is logged
	/// instead of escaping the event call.
	/// </summary>
	void ShowGraphicsOptions(){
		try{
			_options.Close();
			graphicsOptionsUI.Show();
		}catch (System.Exception ex){
			DebugConsole.SubmitException("Exception starting graphics options",ex);
		}
	}

}
