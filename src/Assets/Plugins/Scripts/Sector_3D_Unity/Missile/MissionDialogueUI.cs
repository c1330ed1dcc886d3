/*
 * Shows mission conversations one at a time in a dialogue panel and keeps an expandable comms log.
 * Show queues a conversation and at once writes its whole line path to the campaign log. Update
 * starts the next queued conversation when none is showing and no tutorial is busy. It then counts
 * down each line's display time and picks the following line through ChooseNextLine until that
 * returns -1. Every displayed line is appended to deliveredLines, which
 * UpdateExtendedDialogueTable renders into the log table once per entry. Opening and closing the
 * log switch the InputManager context and restore the previous one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MissionDialogueUI : MonoBehaviour
{
    private const float INTRO_FRAMES = 30.0f;

    /// <summary>
    /// Set in Awake; the most recently awakened instance wins.
    /// </summary>
    public static MissionDialogueUI Instance;

    public UIPanel dialoguePanel;
    public UIWidget container;

    public UISprite characterPortraitSprite;
    public UILabel characterNameLabel;
    public UILabel dialogueLabel;

    public UILabel expandHintLabel;

    public GameObject extendedDialogue;
    public UITable dialogueTable;
    public UIScrollView scrollview;
    public GameObject lineLeftObject;
    public GameObject lineRightObject;
    public GameObject endTransmissionObject;
    public GameObject commsLogButtons;

    public GUIStyle textStyle;
    public GUIStyle nameStyle;
    public float dialogTextWidth;
    public Texture2D dialogHighlightTexture;
    public Texture2D noPortrait;

    /// <summary>
    /// True from _Start until _Hide finishes, so the queue waits for the fade.
    /// </summary>
    bool showing = false;
    bool paused = false;
    bool showCommsButton = false;
    string dialogueText;
    /// <summary>
    /// Seconds left for the current line; maxCounter keeps its starting value for
    /// OnAdvanceDialogue.
    /// </summary>
    float counter;
    float maxCounter;
    int line;
    Texture2D characterPortrait;
    Conversation activeConversation;
    InputManager inputManager;
    StaticData staticData;

    TextRepository dialogueRepo;
    TextRepository characterRepo;

    /// <summary>
    /// While true, the intro scale or the fade-out is running and the countdown is frozen.
    /// </summary>
    bool animating;

    Rect transmisionIndicatorRect;

    List<Conversation> queue;

    /// <summary>
    /// Log history. An entry with null text marks an end of transmission, and tableEntry is set
    /// once the entry has been rendered.
    /// </summary>
    List<DialogueLine> deliveredLines;

    TutorialManager tutorialManager;

    void Awake()
    {
        Instance = this;
        tutorialManager = FindObjectOfType<TutorialManager>();
        staticData = GameObject.FindObjectOfType<StaticData>();
        inputManager = FindObjectOfType<InputManager>();

        // Each repository is loaded once and registered, so later instances reuse it.
        dialogueRepo = RepositoryManager<TextRepository>.Instance.GetRepository("dialogue");

        if (dialogueRepo == null)
        {
            dialogueRepo = new TextRepository();
            dialogueRepo.LoadFromFile("data/dialogue.txt");
            RepositoryManager<TextRepository>.Instance.RegisterRepository("dialogue", dialogueRepo);
        }

        characterRepo = RepositoryManager<TextRepository>.Instance.GetRepository("characterStrings");

        if (characterRepo == null)
        {
            characterRepo = new TextRepository();
            characterRepo.LoadFromResource("CharacterStrings");
            RepositoryManager<TextRepository>.Instance.RegisterRepository("characterStrings", characterRepo);
        }

        queue = new List<Conversation>();
        deliveredLines = new List<DialogueLine>();
    }

    public bool ShowCommsButton
    {
        set
        {
            // True shows the log buttons at once only when no dialogue is showing; otherwise _Hide
            // shows them after the conversation. False hides them immediately.
            showCommsButton = value;

            // handle showing immediately
            if (value && !showing)
            {
                // this is a safeguard in case dialogue UI is showing , but no dialogue is on to show this.
                commsLogButtons.SetActive(true);
            }

            // an override to hide
            if (!value)
            {
                commsLogButtons.SetActive(false);
            }
        }
    }

    public bool Pause
    {
        set { paused = value; }
    }

    public bool Showing
    {
        get { return showing; }
    }

    public bool IsExtendedDialogueOpen
    {
        get { return extendedDialogue.activeSelf; }
    }

    /// <summary>
    /// Replaces the dialogue repository that Awake found or loaded.
    /// </summary>
    public TextRepository TextRepo
    {
        set { dialogueRepo = value; }
    }

    void Start()
    {
        dialoguePanel.enabled = false;
        extendedDialogue.SetActive(false);

        commsLogButtons.SetActive(false);
    }

    void Update()
    {
        if (showing)
        {
            if (!animating && !paused)
            {
                // PingPong over 0 to 0.5, plus 0.5, pulses alpha between 0.5 and 1, one full cycle
                // every 2 seconds.
                dialoguePanel.alpha = Mathf.PingPong(Time.time / 2.0f, 0.50f) + 0.5f;

                counter -= Time.deltaTime;
                if (counter < 0)
                {
                    int next = ChooseNextLine(activeConversation, activeConversation.dialogue[line].nextLine);

                    if (next == -1)
                    {
                        // An empty line is logged as the end-of-transmission marker before hiding.
                        deliveredLines.Add(new DialogueLine());
                        StartCoroutine(UpdateExtendedDialogueTable());
                        StartCoroutine(_Hide());
                    }
                    else
                    {
                        line = next;
                        ConfigureLine();

                    }
                }
            }

            // update hint as well
            expandHintLabel.enabled = inputManager != null && (inputManager.Context == InputContext.ChooseAction || inputManager.Context == InputContext.PostBattle);
        }
        else
        {
            // _Start sets showing before its first yield, so at most one conversation starts per
            // frame.
            if (tutorialManager == null || !tutorialManager.IsBusy)
            {
                if (queue.Count > 0)
                {
                    StartCoroutine(_Start(queue[0]));
                    queue.RemoveAt(0);
                }
            }
        }
    }

    public void Show(Conversation conversation)
    {
        // Null or empty conversations are ignored.
        if (conversation != null && conversation.dialogue != null && conversation.dialogue.Length > 0)
        {
            queue.Add(conversation);

            // this has to be done here because our style sheet information gets invalidated up on replaying a mission.
            SaveDialogue(conversation);
        }
    }

    public void Populate(List<DialogueData> dialogue)
    {
        // Rebuilds the log from saved data. Entries with an empty CharacterId keep null text and
        // so become end-of-transmission markers, matching the empty line SaveDialogue writes.
        deliveredLines.Clear();

        foreach (DialogueData d in dialogue)
        {
            DialogueLine dl = new DialogueLine();

            if (!string.IsNullOrEmpty(d.CharacterId))
            {
                dl.text = d.Dialogue;

                // Character ids are lowercased for the lookup.
                CharacterPrototype cp = staticData.GetCharacterPrototype(d.CharacterId.ToLower());

                if (cp != null)
                {
                    dl.portrait = cp.portrait.crewSelectIcon;
                    dl.character = cp.characterId;
                }
            }

            deliveredLines.Add(dl);
        }
    }

    public void OnAdvanceDialogue()
    {
        if (showing)
        {
            // Skipping works only after a line has shown for more than 0.25 seconds; the zeroed
            // counter drops below 0 on the next Update, which then advances.
            if (maxCounter - counter > 0.25f)
            {
                counter = 0;
            }
        }
    }

    public void OnClickDialogue()
    {
        // With an InputManager, the log opens only from ChooseAction or PostBattle, or when
        // already in ExtendedDialogue; the previous context is kept for OnCloseLog.
        if (inputManager != null && inputManager.Context != InputContext.ExtendedDialogue)
        {
            if (inputManager.Context == InputContext.Simulation)
            {
                // do not allow this.
                return;
            }

            if (!(inputManager.Context == InputContext.ChooseAction || inputManager.Context == InputContext.PostBattle))
            {
                return;
            }

            lastContext = inputManager.Context;
            inputManager.SetState(InputContext.ExtendedDialogue);
        }

        // if dialogue is on, hide it temporarily
        if (dialoguePanel.enabled || !showing)
        {
            // Reached when the panel is visible or nothing is showing; the panel stays hidden
            // while the log is open and is restored by OnCloseLog.
            dialoguePanel.enabled = false;
            extendedDialogue.gameObject.SetActive(true);
            StartCoroutine(UpdateExtendedDialogueTable());
        }
    }

    /// <summary>
    /// Does nothing while the log is closed. Only entries without a tableEntry get a row, so
    /// repeated calls never duplicate rows. Null text gets the end-transmission row, speaker
    /// valeron the left row, and others the right row.
    /// </summary>
    IEnumerator UpdateExtendedDialogueTable()
    {
        if (extendedDialogue.activeSelf)
        {
            for (int i = 0; i < deliveredLines.Count; i++)
            {
                if (deliveredLines[i].tableEntry == null)
                {
                    bool endTransmission = false;

                    GameObject prefab = null;

                    if (deliveredLines[i].text == null)
                    {
                        prefab = endTransmissionObject;
                        endTransmission = true;
                    }
                    else
                    {
                        prefab = (deliveredLines[i].character == "valeron") ? lineLeftObject : lineRightObject;
                    }

                    GameObject go = NGUITools.AddChild(dialogueTable.gameObject, prefab);
                    go.SetActive(true);
                    if (!endTransmission)
                    {
                        UILabel label = go.GetComponentInChildren<UILabel>();
                        label.text = deliveredLines[i].text;

                        UITexture texture = go.GetComponentInChildren<UITexture>();
                        texture.mainTexture = deliveredLines[i].portrait;


                    }
                    deliveredLines[i].tableEntry = go;
                    dialogueTable.repositionNow = true;
                }
            }

            // Lameness because dialogue panel disables its children which do not get re-enabled.
            yield return new WaitForEndOfFrame();

            // Sets the scrollbar after a frame, once the table has had a chance to reposition.
            scrollview.verticalScrollBar.value = 1;
        }
    }

    /// <summary>
    /// Restores the panel only if a conversation is still showing, and returns input to the context
    /// saved when the log opened. The comms buttons are restored here only when there is no
    /// InputManager.
    /// </summary>
    public void OnCloseLog()
    {
        extendedDialogue.gameObject.SetActive(false);

        // if dialogue was enabled, re-show
        if (showing)
        {
            dialoguePanel.enabled = true;
        }

        if (inputManager != null)
        {
            inputManager.SetState(lastContext);
        }
        else if (showCommsButton && !showing) // if dialogue not showing, restore comms button... ugh
        {
            commsLogButtons.SetActive(showCommsButton);
        }

        AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
    }

    public void OnOpenLog()
    {
        if (inputManager != null)
        {
            // Saved so that OnCloseLog can return to this context.
            lastContext = inputManager.Context;
            inputManager.SetState(InputContext.ExtendedDialogue);
        }

        extendedDialogue.gameObject.SetActive(true);
        StartCoroutine(UpdateExtendedDialogueTable());
    }

    int ChooseNextLine(Conversation conversation, int[] options)
    {
        if (options.Length == 0)
        {
            return -1; // no next line, abort.
        }

        if (options.Length == 1)
        {
            return options[0];
        }

        for (int i = 0; i < options.Length; i++)
        {
            if (options[i] == -1)
            {
                return -1;
            }

            string charId = conversation.dialogue[options[i]].characterId;
            CharacterInstance target = Manager<GlobalData>.Instance.ActiveCampaign.CharacterList.Where(x => string.Compare(charId, x.characterId, System.StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();

            if (target != null)
            {
                return options[i];
            }
        }

        return -1;
    }

    IEnumerator _Start(Conversation conversation)
    {
        commsLogButtons.SetActive(false);

        showing = true;

        activeConversation = conversation;

        // With the log open, the panel stays hidden and the intro animation is skipped; lines
        // still reach the log through ConfigureLine.
        if (!extendedDialogue.activeSelf)
        {
            dialoguePanel.alpha = 1;
            dialoguePanel.enabled = true;
        }

        line = 0;
        ConfigureLine();
        if (!extendedDialogue.activeSelf)
        {
            animating = true;
            yield return StartCoroutine(_Animate());
        }


    }

    /// <summary>
    /// Scales the container up from 0 by frame time over about one second, then snaps it to full
    /// size.
    /// </summary>
    IEnumerator _Animate()
    {
        float t = 0;
        while (t <= 1.0f)
        {
            container.transform.localScale = new Vector3(t, t, t);

            yield return new WaitForEndOfFrame();
            t += Time.deltaTime;
        }

        container.transform.localScale = Vector3.one;

        animating = false;
    }

    IEnumerator _Hide()
    {
        if (dialoguePanel.enabled)
        {
            animating = true;

            // The fade runs only when nothing else is queued: 10 steps of 0.1 alpha, 0.05 seconds
            // apart, about half a second. With a conversation queued, the panel hides at once.
            if (queue.Count == 0)
            {
                float t = 1;
                for (int i = 0; i < 10; i++)
                {
                    dialoguePanel.alpha = t;
                    t -= 0.1f;

                    yield return new WaitForSeconds(0.05f);
                }
            }

            dialoguePanel.enabled = false;
            animating = false;

            if (showCommsButton)
            {
                commsLogButtons.SetActive(true);
            }
        }

        dialogueLabel.text = string.Empty;
        // showing is cleared last, so Update does not start the next conversation until the hide
        // has finished.
        showing = false;
    }

    void ConfigureLine()
    {
        dialogueText = dialogueRepo.GetString(activeConversation.dialogue[line].dialogueId);

        CharacterPrototype cp = staticData.GetCharacterPrototype(activeConversation.dialogue[line].characterId);
        if (cp != null)
        {
            characterNameLabel.text = characterRepo.GetString(cp.nameTextId).ToUpper();
            characterPortraitSprite.spriteName = cp.portrait.portraitSpriteName;
        }
        else
        {
            Debug.LogError("ERROR: CharacterId not found : " + activeConversation.dialogue[line].characterId);
            characterPortraitSprite.spriteName = "No_Portrait";
        }

        dialogueLabel.text = dialogueText;


        // 1.5 seconds + 450ms per space - better!!
        int count = 0;
        // Display time is 1.5 seconds plus 0.45 per space, so a line with 4 spaces stays 1.5 + 1.8
        // = 3.3 seconds.
        foreach (char c in dialogueText)
        {
            if (c == ' ')
            {
                count++;
            }
        }

        maxCounter = counter = 1.5f + (0.45f * count);



        // The first line of a conversation plays the start sound, and later lines play the next
        // sound.
        if (line == 0)
        {
            AudioManager.Instance.Play(AudioEffectType.DialogTextStart);
        }
        else
        {
            AudioManager.Instance.Play(AudioEffectType.DialogTextNext);
        }

        DialogueLine dl = new DialogueLine();
        dl.text = dialogueText;

        if (cp != null)
        {
            dl.portrait = cp.portrait.crewSelectIcon;
            dl.character = cp.characterId;
        }

        // Each shown line is logged, and an open log is updated immediately.
        deliveredLines.Add(dl);

        if (extendedDialogue.activeSelf)
        {
            StartCoroutine(UpdateExtendedDialogueTable());
        }
    }

    void SaveDialogue(Conversation c)
    {
        CampaignData campaign = Manager<GlobalData>.Instance.ActiveCampaign;

        int l = 0;

        while (l != -1)
        {
            string dialogueText = dialogueRepo.GetString(c.dialogue[l].dialogueId);

            campaign.AddConversationLine(c.dialogue[l].characterId, dialogueText);

            l = ChooseNextLine(c, c.dialogue[l].nextLine);
        }

        campaign.AddConversationLine(string.Empty, string.Empty); // marker for end of a transmission
    }

    /// <summary>
    /// Input context to restore in OnCloseLog.
    /// </summary>
    InputContext lastContext;


    /// <summary>
    /// One log entry: a line's text and portrait, or null text for an end of transmission, plus its
    /// table row once rendered.
    /// </summary>
    class DialogueLine
    {
        public Texture2D portrait;
        public string text;
        public string character;
        public GameObject tableEntry;
    }

}
