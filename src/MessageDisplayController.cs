/*
 * Drives a chat-style story from Dialoguer nodes. Each node's text is parsed into NPC messages,
 * timed waits and typed-input prompts, shown with a typing delay, and the player's choice or typed
 * answer goes back through Dialoguer.ContinueDialogue. Every answer is saved in PlayerPrefs under
 * a "dialogue-node" key. A returning player is caught up by restarting the saved chapter at zero
 * typing speed and replaying those answers until the node last reached in live play. The flags
 * isCatchingConvoUp, isAwaitingTypedInput and isNPCCurrentlyBusy decide at each node whether to
 * show options, wait, prompt or continue automatically, and Dialoguer events are registered before
 * Dialoguer.Initialize. The class also runs the introduction and ending sequences, chapter
 * unlocking, display transitions, ad and rating prompts and an on-screen log.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System;
using System.Globalization;

public class MessageDisplayController : MonoBehaviour
{

    [SerializeField]
    Image msgSentPrefab;
    /// <summary>
    /// Each clone field holds only the most recently instantiated copy; earlier copies stay in
    /// their panels and are reached through the panel's children or through playerResponses.
    /// </summary>
    Image msgSentClone;
    [SerializeField]
    Image systemMsgPrefab;
    Image systemMsgClone;
    [SerializeField]
    Image msgReceivedPrefab;
    Image msgReceivedClone;
    [SerializeField]
    Button msgResponsePrefab;
    Button msgResponseClone;
    /// <summary>
    /// Parent for conversation bubbles; ClearConversationContentPane keeps its first child and any
    /// child named "LoadingAnimation".
    /// </summary>
    [SerializeField]
    GameObject messageDisplayPanel;
    /// <summary>
    /// Parent for response buttons, which are also tracked in playerResponses so they can be
    /// destroyed after a choice.
    /// </summary>
    [SerializeField]
    GameObject responseDisplayPanel;

    [SerializeField]
    MessageViewer _MessageViewer;

    [SerializeField]
    LoadingScreen loadingScreen;

    int messagesInQueue = 0;
    /// <summary>
    /// While false, Update hides the loading indicator every frame; the introduction and message
    /// coroutines set it true only around their typing waits.
    /// </summary>
    bool isLoading = false;

    /// <summary>
    /// FIFO of NPC lines waiting to be shown: calculateNPCMessage appends, displayNPCMessages
    /// removes from the front, and SelectChapter empties it.
    /// </summary>
    List<string> npcMessages = new List<string>();


    /// <summary>
    /// Seconds of simulated typing per character; at 0.075 a 40-character line gives (int)(40 ×
    /// 0.075) = 3 seconds. Catch-up and DEBUG_SKIP_DIALOGUE set it to 0, and
    /// CatchUpConvo_BEGIN_GAME reloads the saved value.
    /// </summary>
    private static double DEFAULT_TYPING_SPEED = 0.075;
    public double typingSpeed = DEFAULT_TYPING_SPEED;
    /// <summary>
    /// Pause between hiding the response buttons and acting on a choice, and between fading out and
    /// switching displays; getTransitionDelay returns 0 instead during catch-up.
    /// </summary>
    private static float DEFAULT_TRANSITION_DELAY = 0.4f;

    /// <summary>
    /// Buttons currently shown; they are rebuilt for each branched node and destroyed as soon as
    /// one is selected.
    /// </summary>
    List<Button> playerResponses = new List<Button>();
    int _currentChoice;

    [SerializeField]
    List<GameObject> gameDisplays = new List<GameObject>();

    Coroutine previousMessage = null;

    /// <summary>
    /// Chapters are numbered 0 to this value, so chapter buttons, unlocking and saved-answer
    /// clearing cover four chapters, and finishing chapter 3 starts the ending.
    /// </summary>
    public static int INDEX_OF_FINAL_DIALOGUE = 3;
    /// <summary>
    /// Upper bound, exclusive, of the node IDs whose saved answers are cleared per chapter.
    /// </summary>
    private static int MAX_NUM_NODES = 174;

    /// <summary>
    /// Texts of the offered choices in the order Dialoguer numbers them;
    /// playerResponseSelectedWithWaiting turns the chosen text back into that index.
    /// </summary>
    private List<string> playerResponseChoices = new List<string>();
    /// <summary>
    /// Node Dialoguer last sent through onTextPhase; its windowType, choices and nodeID drive
    /// option display, hints, save keys and the catch-up stop check.
    /// </summary>
    private DialoguerTextData currentDialoguerNodeData;

    AudioSource Audio_BackgroundSounds;
    AudioSource Audio_SoundEffects;

    /// <summary>
    /// Set while parsing a node with a [terms] or &lt;type&gt; prompt; displayNPCMessages consumes
    /// it after the node's messages and turns it into isAwaitingTypedInput.
    /// </summary>
    private bool willRequestCustomInput = false;
    
    /// <summary>
    /// Set for a node holding both *minutes* and [terms], which opens a countdown during which a
    /// typed answer is accepted.
    /// </summary>
    private bool willRequestTimeLimitInput = false;
    
    /// <summary>
    /// True while the prompt accepts typed text; DisplayPlayerOptions and the catch-up replay both
    /// branch on it.
    /// </summary>
    private bool isAwaitingTypedInput = false;

    /// <summary>
    /// PlayerPrefs key under which a personal answer from a &lt;type&gt; node is stored, for
    /// example "NAME"; empty for [terms] nodes, whose answers are checked against validUserInputs
    /// instead.
    /// </summary>
    private String customPersonalInputType = String.Empty;

    /// <summary>
    /// Accepted substrings for the current [terms] prompt, compared case-insensitively in
    /// EvaluateCustomResponse.
    /// </summary>
    private List<string> validUserInputs;

    /// <summary>
    /// Position in the current node's choices used as hints; reset to 0 whenever a [terms] node is
    /// parsed.
    /// </summary>
    private int currentHintIndex = 0;

    /// <summary>
    /// Save key of the last node replayed during catch-up; meeting the same key again straight
    /// afterwards stops the replay of that node.
    /// </summary>
    private string HACK_LAST_NODE_SEEN = String.Empty;

    /// <summary>
    /// Counter shown in the save log messages only.
    /// </summary>
    private int DebugNum = 0;


    /// <summary>
    /// True while a countdown runs, either a busy break or a timed input; willNPCBeBusy marks a
    /// parsed *minutes* node whose break starts once its messages are shown.
    /// </summary>
    private bool isNPCCurrentlyBusy = false;
    private bool willNPCBeBusy = false;
    /// <summary>
    /// Moment the countdown ends; it is also saved under "NPC_Return_Time" as DateTime.ToBinary
    /// text so a countdown survives a restart.
    /// </summary>
    private DateTime NPCReturnTime;

    /// <summary>
    /// Text inside whichever countdown panel is active; only BeginTimeLimitInput and
    /// BeginNPCBusyTime set it, and both also set isNPCCurrentlyBusy, so Update reads it only after
    /// one of them ran.
    /// </summary>
    Text timeLeftDisplay;

    [SerializeField]
    Scrollbar mainScrollBar;

    [SerializeField]
    GameObject NPCBusyDisplay;

    /// <summary>
    /// Its active state is how Update tells a timed input from a plain busy break when the
    /// countdown ends.
    /// </summary>
    [SerializeField]
    GameObject TimedInputDisplay;

    /// <summary>
    /// Receives the ending summary built from saved personal answers.
    /// </summary>
    [SerializeField]
    Text txtFinalNote;

    [SerializeField]
    GameObject credits;

    /// <summary>
    /// Expected to hold one Button child per chapter, at child indexes 0 to
    /// INDEX_OF_FINAL_DIALOGUE.
    /// </summary>
    [SerializeField]
    GameObject chapterSelection;

    [SerializeField]
    RateUs UserRatingRequest;

    /// <summary>
    /// Tutorial hints destroyed on the first choice or when resuming; slots may already be null.
    /// </summary>
    [SerializeField]
    public GameObject[] clickHints;

    /// <summary>
    /// Inspector switches for testing; DEBUG_PRINT_LOGS only matters when the component is enabled,
    /// since OnEnable reads it then.
    /// </summary>
    [SerializeField]
    bool DEBUG_MUTE = false,
         DEBUG_SKIP_DIALOGUE = false,
         DEBUG_SKIP_INTRO = false,
         DEBUG_UNLOCK_ALL_CHAPTERS = false,
         DEBUG_FORCE_FIRST_TIME_PLAYER = false,
         DEBUG_SKIP_WAITING = false,
         DEBUG_SKIP_QUESTIONS = false,
         DEBUG_PRINT_LOGS = false;


    /// <summary>
    /// Static and theme clips are used in the ending; the other three mark received messages, sent
    /// messages and rejected input.
    /// </summary>
    [SerializeField]
    AudioClip AC_staticSounds, AC_peppersTheme, AC_msgRecieved, AC_msgSent, AC_error;

    /// <summary>
    /// Countdown length parsed from the *minutes* part of the last node that had one.
    /// </summary>
    private TimeSpan NPC_Delay;

    private bool DO_WE_NEED_HACK1, DO_WE_NEED_HACK2;

    /// <summary>
    /// Set when a display coroutine starts and cleared before catch-up auto-selection; Update
    /// checks it so a finished catch-up wait does not start a second display.
    /// </summary>
    bool isAlreadyDisplayingMessages = false;

    /// <summary>
    /// Chooses what a selected response does: Introduction runs the intro steps, EndGame runs the
    /// ending, InGame sends it into the dialogue.
    /// </summary>
    private GameState currentState = GameState.InGame;

    /// <summary>
    /// Chapter index, also the first part of every save key; -1 in PlayerPrefs means no game has
    /// started.
    /// </summary>
    int currentDialogueID;

    /// <summary>
    /// True while saved answers are replayed: typing and transition delays are 0, sounds and
    /// analytics are skipped, LastNodeID is left as is and any saved typed answer is accepted.
    /// </summary>
    public bool isCatchingConvoUp = false;
    /// <summary>
    /// Set for each new node and cleared once its options are shown, so displayNPCMessages shows a
    /// node's options at most once.
    /// </summary>
    bool iShouldPrintNPCResponses;

    /// <summary>
    /// Set at the end of the ending sequence; the next TransitionDisplays call shows the email
    /// prompt and clears it.
    /// </summary>
    bool gameEndedSoPromptEmailUs = false;

    /// <summary>
    /// Private variables for logging.
    /// </summary>

    string myLog;
    /// <summary>
    /// Every log entry received since enabling is kept, and HandleLog rebuilds myLog from all of
    /// them.
    /// </summary>
    Queue myLogQueue = new Queue();

    void OnEnable()
    {
        // Subscribes only when DEBUG_PRINT_LOGS is set; OnDisable removes the handler either way,
        // which C# allows even when it was never added.
        if (DEBUG_PRINT_LOGS)
        {
            Application.logMessageReceived += HandleLog;
        }
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    /// <summary>
    /// Initialize the variables needed, and pull any of the saved variables for starting a conversation.
    /// </summary>
    void Start()
    {
        Debug.Log("Starting ======================================================================");
        Debug.Log("Starting ======================================================================");
        Debug.Log("Starting ======================================================================");
        Debug.Log("Starting ======================================================================");
        Debug.Log("Starting ======================================================================");
        // Restores a countdown end time saved in an earlier session; the value is
        // DateTime.ToBinary output stored as decimal text.
        if (PlayerPrefs.HasKey("NPC_Return_Time"))
        {
            string timeSaved = PlayerPrefs.GetString("NPC_Return_Time", null);
            if (!timeSaved.Equals(null))
            {
                NPCReturnTime = DateTime.FromBinary(Convert.ToInt64(timeSaved));
            }
        }

        if (DEBUG_SKIP_DIALOGUE)
        {
            typingSpeed = 0;
        }

        // A missing or empty value is replaced with the current time, so later reads of this key
        // have a number to parse.
        if (PlayerPrefs.GetString("NPC_Return_Time").Equals(String.Empty))
        {
            PlayerPrefs.SetString("NPC_Return_Time", DateTime.Now.ToBinary().ToString());
            Debug.LogError("The NPC_Return_Time was empty, possibly an error");
        }


        // Background audio comes from this object and sound effects from its first child, so the
        // child order in the scene matters.
        Audio_BackgroundSounds = GetComponent<AudioSource>();
        Audio_BackgroundSounds.Play();

        Audio_SoundEffects = this.transform.GetChild(0).GetComponent<AudioSource>();

        // Chapter buttons are set from Levels_Unlocked before any dialogue starts.
        UpdateChapterSelection();

        if (DEBUG_MUTE)
        {
            Audio_BackgroundSounds.volume = 0;
        }
        // Handlers are added before Dialoguer.Initialize so that no node event arrives without
        // them.
        addDialoguerEvents();
        Dialoguer.Initialize();

        // Picks the start path: -1, meaning never started or reset, runs the introduction, while
        // any chapter index resumes that chapter through catch-up.
        currentDialogueID = PlayerPrefs.GetInt("Current_Dialogue_ID", -1);
        // Starts the ad library and preloads a rewarded ad for EndNPCWaitTime.
        Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);

        Heyzap.HZIncentivizedAd.Fetch();

        if (currentDialogueID == -1 || DEBUG_FORCE_FIRST_TIME_PLAYER)
        {
            if (DEBUG_FORCE_FIRST_TIME_PLAYER)
            {
                ResetGame();

            }
            // Each terms answer goes into both the buttons and playerResponseChoices, so the
            // chosen text maps back to index 0 (accept) or 1 (didn't read), which
            // CompleteTheIntroduction receives.
            currentState = GameState.Introduction;
            AddPlayerResponse("I have read the terms in their entirety and willingly accept!");
            playerResponseChoices.Add("I have read the terms in their entirety and willingly accept!");
            AddPlayerResponse("Too long, didn't read.");
            playerResponseChoices.Add("Too long, didn't read.");
            loadingScreen.StartGame();
        }
        else
        {
            // The conversation pane is emptied before catch-up, which rebuilds it message by
            // message.
            RemoveClickHints();
            ClearConversationContentPane();
            CatchUpConvo_Begin();
        }
    }

    /// <summary>
    /// Destroys each hint still present; null slots are skipped.
    /// </summary>
    private void RemoveClickHints()
    {
        for (int i = 0; i < clickHints.Length; i++)
        {
            if (clickHints[i] != null)
            {
                Destroy(clickHints[i]);
            }
        }
    }

    /// <summary>
    /// Writes defaults for ads, rating, unlocks and progress. RefreshSavedConvos stores
    /// currentDialogueID, and the following line overwrites it with -1, so the game ends up marked
    /// as never started.
    /// </summary>
    public void ResetGame()
    {
        PlayerPrefs.SetInt("removeAds", 0);
        PlayerPrefs.SetInt("appRating", 0);
        RefreshSavedConvos();
        PlayerPrefs.SetInt("Levels_Unlocked", -1);
        PlayerPrefs.SetInt("Current_Dialogue_ID", -1);
        PlayerPrefs.SetInt("Ad_Opportunites_Reached", 0);
        PlayerPrefs.SetInt("Ads_Watched", 0);
        Debug.Log("Reset.");
    }

    /// <summary>
    /// With isCatchingConvoUp set and zero typing speed, each node Dialoguer sends goes through
    /// onDialogueTextPhaseHandler and displayNPCMessages, which calls
    /// CatchUpConvo_AutomaticSelection to feed back the saved answer.
    /// </summary>
    private void CatchUpConvo_Begin()
    {
        Debug.Log("++++++++CatchUpConvo_Begin++++++++");

        isCatchingConvoUp = true;
        typingSpeed = 0;
        currentState = GameState.InGame;
        Dialoguer.StartDialogue(currentDialogueID);
    }

    /// <summary>
    /// Stores the answer under the current node's "dialogue-node" key, for example "1-28" for node
    /// 28 of chapter 1, and writes PlayerPrefs to disk at once. currentDialoguerNodeData must
    /// already be set.
    /// </summary>
    private void CatchUpConvo_SaveResponse(String playerMessage)
    {
        PlayerPrefs.SetString(currentDialogueID + "-" + currentDialoguerNodeData.nodeID, playerMessage);
        Debug.Log("===============================> " + DebugNum + "    SAVING: (" + currentDialogueID + "-" + currentDialoguerNodeData.nodeID + ")            msg:" + playerMessage);
        DebugNum++;
        PlayerPrefs.Save();

        Debug.Log(" You saved: " + PlayerPrefs.GetString(currentDialogueID + "-" + currentDialoguerNodeData.nodeID));
    }

    /// <summary>
    /// Adds one bubble to the conversation pane: received messages use the received prefab and
    /// colour, sent ones the sent prefab and colour.
    /// </summary>
    private void DisplayMessage(Boolean isReceived, String messageText)
    {

        //If the message is in the format of *xx* remove it from the list of messages, because its a delay
        int indexOfFirstAsterick = messageText.IndexOf("*");
        if (indexOfFirstAsterick != -1)
        {
            int indexOfSecondAsterick = messageText.IndexOf("*", indexOfFirstAsterick + 1);
            if (indexOfSecondAsterick != -1)
            {
                // Text with two asterisks, such as "*5*" or "*No Response*", is never shown; a
                // single asterisk does not trigger this.
                return;
            }
        }
        if (isReceived)
        {
            msgReceivedClone = Instantiate(msgReceivedPrefab);
            msgReceivedClone.transform.SetParent(messageDisplayPanel.transform, false);
            msgReceivedClone.color = _MessageViewer.messageRecievedColor;
            _MessageViewer.displayConversationText(msgReceivedClone, messageText);
        }
        else
        {
            msgSentClone = Instantiate(msgSentPrefab);
            msgSentClone.transform.SetParent(messageDisplayPanel.transform, false);
            msgSentClone.color = _MessageViewer.messageSentColor;
            _MessageViewer.displayConversationText(msgSentClone, messageText);
        }
    }

    /// <summary>
    /// Replays the current node's saved answer after its messages are shown. It either ends
    /// catch-up or calls the same handler a live answer would use, which continues the dialogue and
    /// brings in the next node.
    /// </summary>
    private void CatchUpConvo_AutomaticSelection()
    {
        _MessageViewer.scrollToBottom();

        Debug.Log("In auto for msg... (" + currentDialogueID + "-" + currentDialoguerNodeData.nodeID + ")     lastID:" + PlayerPrefs.GetInt("LastNodeID", -1));

        // LastNodeID is the node reached in live play last time; catch-up stops there so the
        // player answers it again.
        if (currentDialoguerNodeData.nodeID == PlayerPrefs.GetInt("LastNodeID", -1))
        {
            Debug.Log("------------------------Last node reached, ending catchUp. = " + currentDialoguerNodeData.nodeID);
            CatchUpConvo_End();
            return;
        }

        if (!isAwaitingTypedInput)
        {
            // A busy break without typed input is left to Update, which continues the node when
            // the countdown ends and restarts the display so replay goes on.
            if (isNPCCurrentlyBusy || willNPCBeBusy)
            {
                Debug.Log("__NPCBusy__, lets hand seperately, iswaitingforinput? (must be false):" + isAwaitingTypedInput);
                return; // NPC is busy, lets wait for conversations to await motion instead
            }

        }

        Debug.Log("LOOKING FOR:" + currentDialogueID + "-" + currentDialoguerNodeData.nodeID);

        if (PlayerPrefs.HasKey(currentDialogueID + "-" + currentDialoguerNodeData.nodeID))
        {
            Debug.Log("FOUND");
            // Stops the same node from being replayed twice in a row, which would repeat its saved
            // answer.
            if (HACK_LAST_NODE_SEEN.Equals(currentDialogueID + "-" + currentDialoguerNodeData.nodeID))
            {
                Debug.LogError("We saw the same node twice: (" + currentDialogueID + "-" + currentDialoguerNodeData.nodeID + ")");
                return;
            }
            HACK_LAST_NODE_SEEN = currentDialogueID + "-" + currentDialoguerNodeData.nodeID;

            String DataFound = PlayerPrefs.GetString(currentDialogueID + "-" + currentDialoguerNodeData.nodeID);
            Debug.Log("Current responce for node: (" + currentDialogueID + "-" + currentDialoguerNodeData.nodeID + ")        =" + DataFound);
            // A blank saved answer ends catch-up here, leaving this node for the player.
            if (DataFound.Equals(null) || DataFound.Trim().Equals(String.Empty))
            {
                Debug.Log("------------------1a - 1: Null answer found for this responce, moving to end");
                CatchUpConvo_End();
            }
            else
            {

                if (isAwaitingTypedInput)
                {
                    Debug.Log("1a - 2: We have a non-null responce for this question...");                    
                    // A non-empty awaited type marks a <type> personal question, whose answer is
                    // stored again under that type.
                    if (!(_MessageViewer.getCustomInputTypeWeAreAwaiting().Equals(String.Empty)))
                    {//its a personalinput question
                        Debug.Log("1a - 2b: It was a personal info question");
                        SaveCustomPersonalInput(DataFound, _MessageViewer.getCustomInputTypeWeAreAwaiting());
                    }
                    else if (DataFound.Equals("*No Response*"))
                    { // A timed input that ran out, or hints that ran out, took branch 1.
                        // "*No Response*" records a timed input or hints that ran out, and replay
                        // takes branch 1, as live play did.
                        _MessageViewer.setCustomInputPromptDisplay(false, string.Empty);
                        _MessageViewer.setResponseDisplayButtonDisplay(false);
                        TimedInputDisplay.SetActive(false);
                        isAwaitingTypedInput = false;
                        isNPCCurrentlyBusy = false;
                        Dialoguer.ContinueDialogue(1);
                    }
                    else
                    { //its a custom question
                        // EvaluateCustomResponse accepts any answer while catching up, so the
                        // saved text is shown and the dialogue continues with choice 0.
                        Debug.Log("1a - 2b: It was a custom responce, our past answer was:" + DataFound);
                        EvaluateCustomResponse(DataFound);
                    }
                }
                else
                {
                    // Multiple-choice answers replay through playerResponseSelected, which maps
                    // the text back to its choice index; a text not among the choices maps to
                    // index 0.
                    Debug.Log("1a - 3: We found a multiple choice question. Past response = " + DataFound);
                    playerResponseSelected(DataFound);
                }
            }
        }
        else
        { // This must mean we are reaching one of the last nodes that were in the past...

            // A node before LastNodeID with no saved answer also ends catch-up, and play resumes
            // from this node.
            Debug.Log("-------------------1b: ERROR, we reached a node that was not the last but we have no answer for it.");
            Debug.LogError("Reached previously encountered node without saved data");
            CatchUpConvo_End();
            return;
        }

    }

    /// <summary>
    /// Only hands control to the loading screen; isCatchingConvoUp stays true until
    /// CatchUpConvo_BEGIN_GAME clears it.
    /// </summary>
    public void CatchUpConvo_End()
    {
        Debug.Log("CatchUpConvo complete");
        loadingScreen.StartGame();

        _MessageViewer.scrollToBottom();
    }

    /// <summary>
    /// Leaves catch-up mode by restoring the saved typing speed and volumes, with defaults of 0.075
    /// and 0.5, then applies the debug overrides.
    /// </summary>
    public void CatchUpConvo_BEGIN_GAME()
    {
        Debug.Log("ENDED_________");

        isCatchingConvoUp = false;
        // The saved settings are read back in the invariant culture, as SetTypingSpeed stores them.
        typingSpeed = float.Parse(PlayerPrefs.GetString("TypingSpeed", DEFAULT_TYPING_SPEED.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        Audio_BackgroundSounds.volume = float.Parse(PlayerPrefs.GetString("BG_Volume", "0.5"), CultureInfo.InvariantCulture);
        Audio_SoundEffects.volume = float.Parse(PlayerPrefs.GetString("SE_Volume", "0.5"), CultureInfo.InvariantCulture);
        
        if(DEBUG_SKIP_DIALOGUE){
          typingSpeed = 0;
        }
        
        if (DEBUG_MUTE)
        {
            Audio_BackgroundSounds.volume = 0;
            Audio_SoundEffects.volume = 0;
        }
        
        // Shows the conversation side and the return-to-menu button once replay is done.
        _MessageViewer.ShowConvoNotResponses();
        _MessageViewer.setReturnToMainMenuButtonDisplay(true);
        _MessageViewer.scrollToBottom();

    }

    /// <summary>
    /// Runs over every chapter, not only the current one, so starting any chapter drops all saved
    /// answers; it then stores currentDialogueID as the chapter to resume.
    /// </summary>
    private void RefreshSavedConvos()
    {
        // This clears dialogues 0 through INDEX_OF_FINAL_DIALOGUE and nodes 0 through 173.
        for (int i = 0; i <= INDEX_OF_FINAL_DIALOGUE; i++)
        { //Chapter index
            for (int j = 0; j < MAX_NUM_NODES; j++)
            { //Node index
                PlayerPrefs.SetString((i + "-" + j), null);
            }
        }
        PlayerPrefs.SetInt("Current_Dialogue_ID", currentDialogueID);
    }

    /// <summary>
    ///  Removes messages on the left side of the window.
    /// </summary>
    public void ClearConversationContentPane()
    {
        // Walks from the last child down to index 1, so child 0 and any child named
        // "LoadingAnimation" are kept.
        for (int i = messageDisplayPanel.transform.childCount - 1; i > 0; i--)
        {
            if (!messageDisplayPanel.transform.GetChild(i).name.Equals("LoadingAnimation"))
            {
                Destroy(messageDisplayPanel.transform.GetChild(i).gameObject);
            }
        }
        // MessageViewer then resets its own display state.
        _MessageViewer.resetMessageDisplay();
    }
    /// <summary>
    /// Removes the responses available on the right side of the window.
    /// </summary>
    public void ClearResponsesContentPane()
    {
        // Going backwards lets RemoveAt drop each entry without skipping the next one.
        for (int i = playerResponses.Count - 1; i >= 0; i--)
        {
            Destroy(playerResponses[i].gameObject);
            playerResponses.RemoveAt(i);
        }
        _MessageViewer.resetResponseDisplay();
    }

    /// <summary>
    /// Index 0 shows a failed send with two replies and sets the EndGame state, so the player's
    /// reply comes back through playerResponseSelectedWithWaiting as index 1.
    /// </summary>
    private IEnumerator EndGame(int endActionIndex)
    {
        int waitTime = 4;
        if (endActionIndex == 0)
        {
            currentState = GameState.EndGame;
            _MessageViewer.setResponseDisplayButtonDisplay(false);
            _MessageViewer.setReturnToMainMenuButtonDisplay(false);
            _MessageViewer.setQuickScrollBarDisplay(false);
          
            Audio_BackgroundSounds.Pause();
            yield return new WaitForSeconds(1);
            systemMsgClone = Instantiate(systemMsgPrefab);
            systemMsgClone.transform.SetParent(messageDisplayPanel.transform, false);
            _MessageViewer.displayConversationText(systemMsgClone, "Message failed to send!");
            _MessageViewer.setResponseDisplayButtonDisplay(true);
            AddPlayerResponse("I thought we were friends");
            playerResponseChoices.Add("I thought we were friends");
            AddPlayerResponse("I thought I knew you");
            playerResponseChoices.Add("I thought I knew you");

        }
        else if (endActionIndex == 1)
        {

            // Stage 1 empties the conversation and plays a timed sequence: 4 s, the unavailable
            // notice for 4 s, static with its sound for 7 s, then 2 s of silence (4 / 2 in integer
            // division).
            ClearConversationContentPane();

            Audio_BackgroundSounds.Pause();
            _MessageViewer.setReturnToMainMenuButtonDisplay(false);
            Debug.Log("kILL SCROLL...");
            _MessageViewer.setQuickScrollBarDisplay(false);

            yield return new WaitForSeconds(waitTime);

            _MessageViewer.setUserNotAvailableDisplay(true);

            yield return new WaitForSeconds(waitTime);

            _MessageViewer.setUserNotAvailableDisplay(false);
            _MessageViewer.setStaticDisplay(true);


            Audio_BackgroundSounds.clip = AC_staticSounds;
            Audio_BackgroundSounds.volume = 0.5f;
            Audio_BackgroundSounds.Play();
            yield return new WaitForSeconds(waitTime + 3);
            _MessageViewer.setStaticDisplay(false);
            Audio_BackgroundSounds.Pause();
            yield return new WaitForSeconds(waitTime / 2);

            Audio_BackgroundSounds.clip = AC_peppersTheme;
            Audio_BackgroundSounds.Play();
            Audio_BackgroundSounds.volume = 1;
            // Each value goes through replaceCustomPersonalInputText, so a missing answer shows
            // its own key name, for example "COLOR".
            txtFinalNote.text = "\n" +
                                "Final Chapter: " + replaceCustomPersonalInputText("{NAME}, {AGE}") + "\n\n" +
                                "Location: " +replaceCustomPersonalInputText("{PLACE}")+"\n\n"+
                                "Favorite Color: " + replaceCustomPersonalInputText("{COLOR}")+"\n\n"+
                                "Personality: " + replaceCustomPersonalInputText("{PERSONALITY_PROFILE}")+"\n\n"+
                                "I love you's per day: " +replaceCustomPersonalInputText("{TIMES_SAID_I_LOVE_YOU}")+"\n\n"+
                                "Love Life: " +replaceCustomPersonalInputText("{ICE_FLAVOR_LOVE_LIFE}")+"\n\n"+
                                "Interesting subject,\nperhaps a visit will do…";
            credits.SetActive(true);
            // Credits stay for 40 seconds before the return button comes back, and the next
            // display transition then prompts for email.
            yield return new WaitForSeconds(40);
            _MessageViewer.setReturnToMainMenuButtonDisplay(true);

            gameEndedSoPromptEmailUs = true;
        }
        else
        {
            // Any other index only logs and stops.
            Debug.LogError("Too many loops in the ending");
            yield break;
        }
    }

    /// <summary>
    /// Perform the game setup, the means to start messaging, and start the conversation.
    /// </summary>
    private IEnumerator CompleteTheIntroduction(int actionIndex)
    {
        // Runs one intro step per call: it picks a system line, waits, shows the line and starts
        // itself with the index plus one, so the steps chain until step 9 starts chapter 0.
        int timeDelay = 2;

        // Skipping jumps straight to the final step with no waits.
        if (DEBUG_SKIP_INTRO)
        {
            actionIndex = 9;
            timeDelay = 0;
        }
        isLoading = true;
        _MessageViewer.setLoadingDisplay(true);

        string systemText = string.Empty;

        if (actionIndex == 0 || actionIndex == 1)
        {
            // Both terms answers continue at step 2: accept (0) is raised to 1 here and the ++ at
            // the end makes it 2, while didn't read (1) reaches 2 through that ++ alone.
            if (actionIndex == 0)
            { //I have read the T&C
                systemText = "You lying fool...";
                actionIndex++;
            }
            else
            {// Didn't read.
                systemText = "You lazy bum...";
            }
            ClearConversationContentPane();
        }
        else if (actionIndex == 2)
        {//We did let them try it

            systemText = "You'll fit in just fine ;)";
        }
        else if (actionIndex == 3)
        {
            //Finding match...

            systemText = "Let's find you a conversation partner...";
        }
        else if (actionIndex == 4)
        {
            systemText = "Searching...";
        }
        else if (actionIndex == 5)
        {
            systemText = "Still searching...";
            // Steps 5 and 7 add waits of 2 and 4 seconds on top of the typing delay.
            yield return new WaitForSeconds(timeDelay);
        }
        else if (actionIndex == 6)
        {
            systemText = "Found!";
        }
        else if (actionIndex == 7)
        {
            systemText = "Connecting you two...";
            yield return new WaitForSeconds(timeDelay * 2);
        } //end - matchfound
        else if (actionIndex == 8)
        {
            systemText = "Have fun!";
        }
        else if (actionIndex == 9)
        {
            //Conversation start!
            isLoading = false;
            // Step 9 unlocks chapter 0, refreshes the chapter buttons and starts dialogue 0, which
            // ends the chain.
            yield return new WaitForSeconds(timeDelay);
            ClearConversationContentPane();
            yield return new WaitForSeconds(timeDelay);
            currentState = GameState.InGame;
            PlayerPrefs.SetInt("Levels_Unlocked", 0);
            UpdateChapterSelection();
            StartDialogue(0);

            yield break;
        }
        else
        {
            Debug.LogError("Too many loops in the introduction");
            yield break;
        }

        // The typing delay is truncated to whole seconds: "Let's find you a conversation
        // partner..." has 40 characters, so 40 × 0.075 = 3 s, while "Found!" gives 0.45, truncated
        // to 0.
        int secondsDelay = (int)(systemText.Length * this.typingSpeed);
        yield return new WaitForSeconds(secondsDelay);
        isLoading = false;
        _MessageViewer.setLoadingDisplay(false);
        systemMsgClone = Instantiate(systemMsgPrefab);
        systemMsgClone.transform.SetParent(messageDisplayPanel.transform, false);
        _MessageViewer.displayConversationText(systemMsgClone, systemText);
        StartCoroutine(CompleteTheIntroduction(++actionIndex));
    }

    /// <summary>
    /// Hides any prompt, starts with an empty button list, records the chapter and starts
    /// Dialoguer, then clears every saved answer and stores this chapter as the one to resume.
    /// </summary>
    public void StartDialogue(int dialogueIndex)
    {
        Debug.Log("start");
        _MessageViewer.setCustomInputPromptDisplay(false, string.Empty);
        playerResponses = new List<Button>();
        currentDialogueID = dialogueIndex;
        Dialoguer.StartDialogue(dialogueIndex);
        RefreshSavedConvos();
    }

    // Update is called once per frame
    void Update()
    {
        // Every frame hides the loading indicator unless a coroutine is in a typing wait, and ends
        // a countdown once all NPC messages are out and its time has passed.
        if(!isLoading){
           _MessageViewer.setLoadingDisplay(false);
        }
        if (npcMessages.Count <= 0 && isNPCCurrentlyBusy)
        {
            // DEBUG_SKIP_WAITING ends any countdown on the first frame.
            if (DEBUG_SKIP_WAITING || DateTime.Now > NPCReturnTime)
            {
                // If a timed typed-input window runs out, "*No Response*" is saved for this node
                // and, once this wait is cleared, the dialogue follows branch 1; the next node then
                // shows its own options. The asterisks mean DisplayMessage will never show this text.
                bool timedInputRanOut = TimedInputDisplay.activeSelf;
                if (timedInputRanOut)
                {
                    isAwaitingTypedInput = false;
                    CatchUpConvo_SaveResponse("*No Response*");
                }
                NPCBusyDisplay.SetActive(false);
                TimedInputDisplay.SetActive(false);
                _MessageViewer.setCustomInputPromptDisplay(false, string.Empty);
                isNPCCurrentlyBusy = false;
                willNPCBeBusy = false;
                // A timed input that ran out takes branch 1, while a plain busy break goes on to
                // the current node's options.
                if (timedInputRanOut)
                {
                    Dialoguer.ContinueDialogue(1);
                }
                else
                {
                    DisplayPlayerOptions();
                }
                Debug.Log("isAlready: " + isAlreadyDisplayingMessages);
                // During catch-up the replay of a busy node was left to this point, so the display
                // coroutine runs again to reach CatchUpConvo_AutomaticSelection.
                if (isCatchingConvoUp && !isAlreadyDisplayingMessages)
                {
                    DisplayNPCMessagesW();
                }
            }
            // Runs on every countdown frame; with 4 min 59.5 s left, "00:04:59.5000000" is cut to
            // "00:04:59".
            TimeSpan timeLeft = NPCReturnTime - DateTime.Now;

            timeLeftDisplay.text = timeLeft.ToString().Substring(0, 8);
        }
    }


    public void EndNPCWaitTime(bool showAd)
    {
        // Only the ad route shows an ad and counts it; both routes end the wait.
        if (showAd)
        {
            // Each call on the ad route counts as an opportunity; Ads_Watched is counted as soon
            // as Show is called, unless removeAds is 1.
            PlayerPrefs.SetInt("Ad_Opportunites_Reached", PlayerPrefs.GetInt("Ad_Opportunites_Reached", 0) + 1);
            if (PlayerPrefs.GetInt("removeAds", 0) != 1)
            {
                if (Heyzap.HZIncentivizedAd.IsAvailable())
                {
                    Heyzap.HZIncentivizedAd.Show();
                }
                else
                {
                    Heyzap.HZInterstitialAd.Show();
                }
                Heyzap.HZIncentivizedAd.Fetch();

                PlayerPrefs.SetInt("Ads_Watched", PlayerPrefs.GetInt("Ads_Watched", 0) + 1);

            }
        }
        // Setting the return time to now, and saving it, lets Update end the wait on its next
        // frame, provided no NPC messages are still queued.
        NPCReturnTime = DateTime.Now;
        PlayerPrefs.SetString("NPC_Return_Time", NPCReturnTime.ToBinary().ToString());
    }


    /// <summary>
    /// Setup the different type of actions for the Dialoguer to callback with.
    /// </summary>
    public void addDialoguerEvents()
    {
        // Start calls this before Dialoguer.Initialize; each call adds the handlers again.
        Dialoguer.events.onTextPhase += onDialogueTextPhaseHandler;
        Dialoguer.events.onEnded += onDialogueEnded;
    }

    /// <summary>
    /// Moves to the next chapter and raises Levels_Unlocked to it. After chapter 3 the index
    /// becomes 4 &gt; 3 and ending stage 0 starts instead; finishing chapter 1, for example,
    /// unlocks and starts chapter 2.
    /// </summary>
    public void onDialogueEnded()
    {
        Debug.Log("Dialogue has ended!!");

        currentDialogueID++;

        if (currentDialogueID >= PlayerPrefs.GetInt("Levels_Unlocked", -1))
        {
            PlayerPrefs.SetInt("Levels_Unlocked", currentDialogueID);
        }
        UpdateChapterSelection();

        if (currentDialogueID > INDEX_OF_FINAL_DIALOGUE)
        {
            StartCoroutine(EndGame(0));
        }
        else
        {
            Debug.Log("Starting Dialogue");
            StartDialogue(currentDialogueID);
        }
    }

    /// <summary>
    /// Button i is enabled when Levels_Unlocked ≥ i, so -1 locks all of them and 0 opens the first;
    /// DEBUG_UNLOCK_ALL_CHAPTERS opens all unless a first-time run is forced.
    /// </summary>
    private void UpdateChapterSelection()
    {
        for (int i = 0; i <= INDEX_OF_FINAL_DIALOGUE; i++)
        {
            Button curChapterButton = chapterSelection.transform.GetChild(i).GetComponent<Button>();

            if (PlayerPrefs.GetInt("Levels_Unlocked", -1) >= i || (DEBUG_UNLOCK_ALL_CHAPTERS && !DEBUG_FORCE_FIRST_TIME_PLAYER))
            {
                curChapterButton.interactable = true;
            }
            else
            {
                curChapterButton.interactable = false;
            }
        }
    }

    /// <summary>
    /// Features for showing when we need to display something new at NPC's conversation points.
    /// </summary>
    private void Analyze(DialoguerTextData data)
    { //Check if we need to display an ad...

        // Maps fixed (chapter, node) pairs to story beats 1 to 18; any other node leaves it at -1
        // and the method returns.
        int attemptAds = -1;

        if (currentDialogueID == 0 && data.nodeID == 45)
        { //Something about the prev conversation... maybe... ex ask 'where did you go?'
            attemptAds = 1;
        }
        else if (currentDialogueID == 0 && data.nodeID == 5)
        {// Vicky asks about the place after breakup....
            attemptAds = 2;
        }
        else if (currentDialogueID == 0 && data.nodeID == 28)
        { // Before crying? She mentions crying...
            attemptAds = 3;
        }
        else if (currentDialogueID == 1 && data.nodeID == 109)
        {//That's interesting you haven't yet…Once 
            attemptAds = 4;
        }
        else if (currentDialogueID == 1 && data.nodeID == 1)
        { // What do you like most about me?
            attemptAds = 5;
        }
        else if (currentDialogueID == 1 && data.nodeID == 28)
        {// you never said anything about my photo...(ind k151)
            attemptAds = 6;
        }
        else if (currentDialogueID == 1 && data.nodeID == 104)
        {// So you do live in crazy, meet me... (ind k196)
            attemptAds = 7;
        }
        else if (currentDialogueID == 1 && data.nodeID == 67)
        { // Before pineapple pizza? (ind k89) yes! 
            attemptAds = 8;
        }
        else if (currentDialogueID == 2 && data.nodeID == 0)
        { // no longer answer people's questions, taking longer
            attemptAds = 9;
        }
        else if (currentDialogueID == 2 && data.nodeID == 17)
        { // That's good… Did that. No contact, took a month (ind k280)
            attemptAds = 10;
        }
        else if (currentDialogueID == 2 && data.nodeID == 40)
        { // You said this was where you lived... (ind k293)
            attemptAds = 11;
        }
        else if (currentDialogueID == 2 && data.nodeID == 47)
        { //you didnt live here before.…Once
            attemptAds = 12;
        }
        else if (currentDialogueID == 2 && data.nodeID == 129)
        { // Mocks typing formally
            attemptAds = 13;
        }
        else if (currentDialogueID == 2 && data.nodeID == 153)
        { // I ate your lunch that day.. (ind k352)
            attemptAds = 14;
        }
        else if (currentDialogueID == 3 && data.nodeID == 1)
        { // embarrassed about flutes ( ind k355)
            attemptAds = 15;
        }
        else if (currentDialogueID == 3 && data.nodeID == 26)
        { // Second flute joke (ind k364)
            attemptAds = 16;
        }
        else if (currentDialogueID == 3 && data.nodeID == 28)
        {  // It's funny, I didn't know either (ind k366)
            attemptAds = 17;
        }
        else if (currentDialogueID == 3 && data.nodeID == 31)
        { // How do you decipher lol @some node?
            attemptAds = 18;
        }

        if (attemptAds == -1)
        {
            return; // We dont yet need to show anything
        }


        //Ratings Logic
        if (PlayerPrefs.GetInt("appRating", -1) < 3)
        { // Review this on X intervals

            // Beats 6, 12 and 17 ask for a rating while appRating is below 3, which includes an
            // unset rating read as -1.
            if (attemptAds == 6 || attemptAds == 12 || attemptAds == 17)
            {
                UserRatingRequest.PromptReview();
            }

        }
        // Every beat, prompted or not, sends a "StoryBeat" analytics event with the beat and the
        // saved ad and rating counters, using -1 for any counter never saved.
        string eventName = "StoryBeat";
        Dictionary<string, object> eventDic = new Dictionary<string, object>();
        eventDic.Add("BeatReached",attemptAds);
        eventDic.Add("AdsInitiated", PlayerPrefs.GetInt("AdsInitiated", -1));
        eventDic.Add("Ad_Opportunites_Reached", PlayerPrefs.GetInt("Ad_Opportunites_Reached", -1));
        eventDic.Add("Ads_Watched", PlayerPrefs.GetInt("Ads_Watched", -1));
        eventDic.Add("appRating", PlayerPrefs.GetInt("appRating", -1));
        Analytics.CustomEvent(eventName, eventDic);
    }

    /// <summary>
    /// Evaluates NPC Messages. These could contain any number of things including a delay, but also the actual messages.
    /// </summary>
    /// <param name="data">Dialoguer's node data for the message.</param>
    public void onDialogueTextPhaseHandler(DialoguerTextData data)
    {
        // Entry point for each node. Outside catch-up the node ID is saved as LastNodeID, which a
        // later catch-up uses as its stop point.
        Debug.Log("REACHED NEW NODE: " + data.text);
        if (!isCatchingConvoUp)
        {
            PlayerPrefs.SetInt("LastNodeID", data.nodeID);
        }
        iShouldPrintNPCResponses = true;
        calculateNPCMessage(data.text);

        currentDialoguerNodeData = data;

        // Beats are analysed only in live play, so replaying a chapter sends no analytics and
        // shows no rating prompts.
        if (!isCatchingConvoUp)
        {
            Analyze(data);
        }
    }

    /// <summary>
    /// Displays the available choices to continue the conversation forth.
    /// </summary>
    private void DisplayPlayerOptions()
    {
        // Only logs; the method still goes on to handle the node type.
        if (isAwaitingTypedInput)
        {
            Debug.LogError("We have been asked to display player responces however the player should be entering typed input.");
        }

        DialoguerTextPhaseType nodeType = currentDialoguerNodeData.windowType;

        // A branched node gets one button per choice, and its choices are copied so the selected
        // text maps back to its index.
        if (nodeType.Equals(DialoguerTextPhaseType.BranchedText))
        {
            playerResponseChoices = new List<string>(currentDialoguerNodeData.choices);
            _MessageViewer.setResponseDisplayButtonDisplay(true);
            foreach (string choice in currentDialoguerNodeData.choices)
            {
                AddPlayerResponse(choice);
            }
        }
        else if (nodeType.Equals(DialoguerTextPhaseType.Text) && !isAwaitingTypedInput)
        {
            // A plain text node with no typed input continues at once with choice 0, in both live
            // play and catch-up.
            Debug.Log("Reached non branch, auto continue...");
            Dialoguer.ContinueDialogue(0);
        }
        else
        {
            Debug.LogError("Unknown node type encountered!");
        }

    }

    private void AddPlayerResponse(string playerResponseChoice)
    {

        // Creates a button under the response panel, tracks it and lets MessageViewer set its
        // text; callers keep playerResponseChoices in the same order.
        msgResponseClone = Instantiate(msgResponsePrefab);
        msgResponseClone.transform.SetParent(responseDisplayPanel.transform, false);
        playerResponses.Add(msgResponseClone);
        _MessageViewer.displayResponseChoice(msgResponseClone, playerResponseChoice);

    }

    /// <summary>
    /// Splits node text at each backslash. Every part before the last becomes a plain NPC message
    /// with {key} substitution, and only the last part is classified and starts the display. For
    /// "Hi\How long?\*5*", "Hi" and "How long?" are queued and "*5*" sets a 5-minute busy break.
    /// </summary>
    private void calculateNPCMessage(String dialoguerText)
    {
        //If the message is in the format of *xx* remove it from the list of messages, because its a delay
        int indexOfNewLine = dialoguerText.IndexOf('\\');
        if (indexOfNewLine == -1)
        {

            int indexOfUserAsterick = dialoguerText.IndexOf('*');
            int indexOfUserBracket = dialoguerText.IndexOf('[');
            // Both markers make a timed typed input, with minutes taken from *n* and accepted
            // terms from [..]. None of the marker branches queues this part as a message.
            if (indexOfUserAsterick != -1 && indexOfUserBracket != -1)
            {
                PrepCustomInput(dialoguerText);

                NPC_Delay = CalculateNPCBusyTime(dialoguerText);
                willRequestTimeLimitInput = true;
                customPersonalInputType = String.Empty;
                currentHintIndex = 0;
            }
            else if (indexOfUserAsterick != -1)
            {
                // Asterisks alone make a busy break of that many minutes, starting after the
                // messages.
                NPC_Delay = CalculateNPCBusyTime(dialoguerText);
                willNPCBeBusy = true;
            }
            else if (indexOfUserBracket != -1)
            {
                // Brackets alone make a typed answer checked against the terms, with no time
                // limit.
                PrepCustomInput(dialoguerText);
                customPersonalInputType = String.Empty;
                willRequestCustomInput = true;
                currentHintIndex = 0;
            }
            else if (dialoguerText.IndexOf('<') != -1)
            {
                // Angle brackets make a personal answer saved under the name between them, such as
                // <NAME>.
                customPersonalInputType = PrepCustomPersonalInput(dialoguerText);
                willRequestCustomInput = true;
            }
            else
            {

                // Any other text is a message, with {key} references filled from saved personal
                // answers.
                if (dialoguerText.IndexOf('{') != -1)
                {
                    dialoguerText = replaceCustomPersonalInputText(dialoguerText);
                }
                npcMessages.Add(dialoguerText);

            }
            // Runs once per node, after its last part, so all queued parts are shown by one
            // coroutine.
            DisplayNPCMessagesW();

        }
        else
        {
            string substr = dialoguerText.Substring(0, indexOfNewLine);
            if (substr.IndexOf('{') != -1)
            {
                substr = replaceCustomPersonalInputText(substr);
            }
            npcMessages.Add(substr);
            calculateNPCMessage(dialoguerText.Substring(indexOfNewLine + 1));

        }
    }

    /// <summary>
    /// Fills {key} references from PlayerPrefs, and a key with no saved value is replaced by its
    /// own name. For "Hi {NAME}, {AGE}" with NAME saved as "abc" and no AGE, the result is "Hi abc,
    /// AGE".
    /// </summary>
    private String replaceCustomPersonalInputText(String textContainingReference)
    {
        int indexOfBegin = textContainingReference.IndexOf("{");
        int indexOfEnd = textContainingReference.IndexOf("}");

        // The method carries on after logging.
        if (indexOfBegin == -1 || indexOfEnd == -1)
        {
            Debug.LogError("Custom input reference is missing a { or } or both (" + textContainingReference + ")");
        }

        String dataRequested = textContainingReference.Substring(indexOfBegin + 1, indexOfEnd - indexOfBegin - 1);
        string dataFound = PlayerPrefs.GetString(dataRequested, string.Empty);

        if(dataFound.Equals(string.Empty))
        {
            Debug.LogError("NO INPUT SAVED FOR " + textContainingReference);
            dataFound = dataRequested;
        }

        String newString = textContainingReference.Substring(0, indexOfBegin) + dataFound + textContainingReference.Substring(indexOfEnd + 1);

        // Each pass replaces the first "{...}" only, so text with several references is handled
        // one at a time through recursion on the text after it; an inserted value is not parsed again.
        if (textContainingReference.Substring(indexOfEnd + 1).Contains("{")) { // We have more than 1 personal reference here
            return textContainingReference.Substring(0, indexOfBegin) + dataFound + replaceCustomPersonalInputText(textContainingReference.Substring(indexOfEnd + 1));

        }

        return newString;
    }

    /// <summary>
    /// Returns the text between the first &lt; and the first &gt;, for example "NAME" for
    /// "&lt;NAME&gt;", which becomes the PlayerPrefs key for the answer.
    /// </summary>
    private string PrepCustomPersonalInput(string dialoguerText)
    {
        int indexOfBegin = dialoguerText.IndexOf("<");
        int indexOfEnd = dialoguerText.IndexOf(">");

        if (indexOfBegin == -1 || indexOfEnd == -1)
        {
            Debug.LogError("Custom personal input reference is missing a < or > or both (" + dialoguerText + ")");
        }

        return dialoguerText.Substring(indexOfBegin + 1, indexOfEnd - indexOfBegin - 1);
    }

    /// <summary>
    /// Handles parsing of any typed input options, and strips NPC input.
    /// </summary>
    /// <param name="validTerms">
    ///  Dialoguer text containing the sections where input can be entered.
    /// </param>
    private void PrepCustomInput(string validTerms)
    {
        // Builds the accepted terms from the first [...] group split on |: "[yes|sure]" gives
        // "yes" and "sure", then "debugskip", which is appended to every list.
        validUserInputs = new List<string>();
        int indexOfBegin = validTerms.IndexOf("[");
        int indexOfEnd = validTerms.IndexOf("]");

        if (indexOfBegin == -1 || indexOfEnd == -1)
        {
            Debug.LogError("Custom input reference is missing a [ or ] or both (" + validTerms + ")");
        }

        validTerms = validTerms.Substring(indexOfBegin + 1, indexOfEnd - indexOfBegin - 1);
        if (validTerms.IndexOf("|") == -1)
        {
            validUserInputs.Add(validTerms);
        }
        else
        {
            // Each pass keeps the text before the first | and continues with the rest; the last
            // piece is added after the loop. An empty piece, as from "||", is added as an empty
            // string, which is contained in any answer.
            while (validTerms.IndexOf("|") != -1)
            {
                validUserInputs.Add(validTerms.Substring(0, validTerms.IndexOf("|")));
                validTerms = validTerms.Substring(validTerms.IndexOf("|") + 1);
            }
            validUserInputs.Add(validTerms);
        }
        validUserInputs.Add("debugskip");

    }

    /// <summary>
    /// Reads the number between the first two asterisks as whole minutes, so "*15*" gives 15
    /// minutes; Int32.Parse throws if that text is not an integer, such as "1.5".
    /// </summary>
    private TimeSpan CalculateNPCBusyTime(string timeToWait)
    {
        int indexOfBegin = timeToWait.IndexOf("*");
        int indexOfEnd = timeToWait.IndexOf("*", timeToWait.IndexOf("*") + 1);

        if (indexOfBegin == -1 || indexOfEnd == -1)
        {
            Debug.LogError("Custom input reference is missing one or two atrix's (" + timeToWait + ")");
        }

        timeToWait = timeToWait.Substring(indexOfBegin + 1, indexOfEnd - indexOfBegin - 1);

        int parsedIntDelay = Int32.Parse(timeToWait);


        // The arguments are hours, minutes and seconds, so the parsed number is minutes.
        return new TimeSpan(0, parsedIntDelay, 0);
    }

    /// <summary>
    /// Opens the timed-input panel and sets when the countdown ends.
    /// </summary>
    private void BeginTimeLimitInput(TimeSpan timeLimit)
    {
        TimedInputDisplay.SetActive(true);

        timeLeftDisplay = TimedInputDisplay.transform.FindChild("TimeLeft").GetComponent<Text>();

        // When catching up before the last live node, that time already passed in the earlier
        // session, so the countdown ends at once. At the last live node the saved end time is
        // restored. In live play the end is now plus the limit, so 5 minutes from 10:00 ends at
        // 10:05, and it is saved for a restart.
        if (isCatchingConvoUp && (PlayerPrefs.GetInt("LastNodeID", -1) != currentDialoguerNodeData.nodeID))
        {
            NPCReturnTime = DateTime.Now;
        }
        else if (isCatchingConvoUp && (PlayerPrefs.GetInt("LastNodeID", -1) == currentDialoguerNodeData.nodeID))
        {
            NPCReturnTime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("NPC_Return_Time")));
        }
        else
        {
            NPCReturnTime = DateTime.Now + timeLimit;
            //We save it:
            PlayerPrefs.SetString("NPC_Return_Time", NPCReturnTime.ToBinary().ToString());
        }


        // The countdown itself is the wait, so the pending busy flag is dropped;
        // displayNPCMessages shows the response button again right after so the player can type.
        willNPCBeBusy = false;
        isNPCCurrentlyBusy = true;
        Debug.Log("Turn off 2");
        _MessageViewer.setResponseDisplayButtonDisplay(false);
    }

    /// <summary>
    /// Uses the same end-time rules as BeginTimeLimitInput but shows the busy panel, and no input
    /// is taken until Update ends the break and shows the options.
    /// </summary>
    private void BeginNPCBusyTime(TimeSpan delay)
    {
        NPCBusyDisplay.SetActive(true);

        timeLeftDisplay = NPCBusyDisplay.transform.FindChild("TimeLeft").GetComponent<Text>();

        if (isCatchingConvoUp && (PlayerPrefs.GetInt("LastNodeID", -1) != currentDialoguerNodeData.nodeID))
        {
            NPCReturnTime = DateTime.Now;
        }
        else if (isCatchingConvoUp && (PlayerPrefs.GetInt("LastNodeID", -1) == currentDialoguerNodeData.nodeID))
        {
            NPCReturnTime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("NPC_Return_Time")));
        }
        else
        {
            NPCReturnTime = DateTime.Now + delay;
            //We save it:
            PlayerPrefs.SetString("NPC_Return_Time", NPCReturnTime.ToBinary().ToString());
        }

        willNPCBeBusy = false;
        isNPCCurrentlyBusy = true;
        _MessageViewer.setResponseDisplayButtonDisplay(false);
    }

    /// <summary>
    /// Displays a queue of all the messages from the NPC at the current conversation point. This also handles detection of blocking requirements
    /// and any time limit requirements.
    /// </summary>
    private void DisplayNPCMessagesW()
    {
        // Marks a display as running before starting it; the catch-up path clears the mark before
        // auto-selecting.
        isAlreadyDisplayingMessages = true;
        StartCoroutine(displayNPCMessages());
    }

    IEnumerator displayNPCMessages()
    {
       
        // The node type is read before the messages are shown.
        DialoguerTextPhaseType nodeType = currentDialoguerNodeData.windowType;

        while (npcMessages.Count > 0)
        {
            String text = npcMessages.ElementAt(0);
            npcMessages.RemoveAt(0);
            // Counted in whole seconds: a 30-character line at 0.075 gives 2 s, so 1 s passes
            // before the loading indicator and 2 s with it. At zero typing speed both waits are 0.
            float secondsDelay = (int)(text.Length * this.typingSpeed);

            //Wait until we typed out this
            yield return new WaitForSeconds(secondsDelay/2);
            isLoading = true;
            _MessageViewer.setLoadingDisplay(true);
            yield return new WaitForSeconds(secondsDelay);
            isLoading = false;
            _MessageViewer.setLoadingDisplay(false);
            DisplayMessage(true, text);
            
            // Catch-up plays no sound.
            if(!isCatchingConvoUp){
             Audio_SoundEffects.clip = AC_msgRecieved;
                Audio_SoundEffects.Play();
            }
           
        }


        // After the messages, at most one follow-up runs, checked in this order: timed input, busy
        // break, typed input, then the options.
        if (willRequestTimeLimitInput)
        {
            BeginTimeLimitInput(NPC_Delay);
            willRequestTimeLimitInput = false;
            isAwaitingTypedInput = true;
            _MessageViewer.setResponseDisplayButtonDisplay(true);
            _MessageViewer.setCustomInputPromptDisplay(true, this.customPersonalInputType);
        }
        else if (willNPCBeBusy) // Load text, delay, display.
        {
            BeginNPCBusyTime(NPC_Delay);
        }
        else if (willRequestCustomInput)
        {
            _MessageViewer.setResponseDisplayButtonDisplay(true);
            _MessageViewer.setCustomInputPromptDisplay(true, this.customPersonalInputType);
            willRequestCustomInput = false;
            isAwaitingTypedInput = true;
        }
        else if (!isNPCCurrentlyBusy && iShouldPrintNPCResponses && !isAwaitingTypedInput)
        {
            // Options are shown only when no wait or typed input is active and this node's options
            // have not been shown yet.
            iShouldPrintNPCResponses = false;
            _MessageViewer.setResponseDisplayButtonDisplay(true);
            nodeType = currentDialoguerNodeData.windowType;
            DisplayPlayerOptions();
        }
        // During catch-up, this point is where the next saved answer gets replayed. Text
        // nodes without typed input are skipped here, because DisplayPlayerOptions already moves
        // them on through ContinueDialogue(0).
        if (isCatchingConvoUp)
        {
            if (!nodeType.Equals(DialoguerTextPhaseType.Text) || isAwaitingTypedInput)
            {
                if (npcMessages.Count != 0)
                {
                    Debug.LogError("We needed to send more messages!");
                    isAlreadyDisplayingMessages = false;
                    DisplayNPCMessagesW();
                }

                isAlreadyDisplayingMessages = false;
                CatchUpConvo_AutomaticSelection();
            }


        }
    }

    /// <summary>
    /// Evaluate the player's message.
    /// </summary>
    public void playerResponseSelected(string messageText)
    {
        // Hints are removed on the first choice; the rest happens in the coroutine after the
        // transition delay.
        RemoveClickHints();
        StartCoroutine(playerResponseSelectedWithWaiting(messageText));
    }

    IEnumerator playerResponseSelectedWithWaiting(String messageText)
    {
        // Finds the first choice whose text equals the message. With duplicate texts the first one
        // wins, and if none matches, index 0 is used.
        int chosenIndex = 0;
        int i = 0;
        foreach (string playerChoice in playerResponseChoices)
        {
            if (playerChoice.Equals(messageText))
            {
                chosenIndex = i;
                break;
            }
            i++;
        }

        for (int j = playerResponses.Count - 1; j >= 0; j--)
        {
            Destroy(playerResponses[j].gameObject);
            playerResponses.RemoveAt(j);
        }
        _MessageViewer.setResponseDisplayButtonDisplay(false);
        _MessageViewer.toggleResponseDisplay();
        // No wait during catch-up, 0.4 s otherwise.
        yield return new WaitForSeconds(isCatchingConvoUp?0:DEFAULT_TRANSITION_DELAY);
        _MessageViewer.resetResponseDisplay();

        // The same selection drives the intro steps, the second ending stage or a dialogue choice;
        // only a dialogue choice is shown as a sent bubble and saved.
        if (currentState == GameState.Introduction)
        {
            StartCoroutine(CompleteTheIntroduction(chosenIndex));
        }
        else if (currentState == GameState.EndGame)
        {
            StartCoroutine(EndGame(1));
        }
        else
        { //We have a regular message

            if (!isCatchingConvoUp)
            {
                Audio_SoundEffects.clip = AC_msgSent;
                Audio_SoundEffects.Play();
            }

            DisplayMessage(false, messageText);
            // The save key comes from currentDialoguerNodeData, so saving runs before
            // ContinueDialogue moves the dialogue on.
            CatchUpConvo_SaveResponse(messageText);
            Dialoguer.ContinueDialogue(chosenIndex);
        }

    }

    public void SaveCustomPersonalInput(string input, String inputType)
    {
        // An empty or blank personal answer is rejected unless questions are being skipped, and then
        // it is replaced with a placeholder.
        if (input.Trim().Length < 1 && !DEBUG_SKIP_QUESTIONS) {
            //We have bad input, so do an animations.
            Audio_SoundEffects.clip = AC_error;
            Audio_SoundEffects.Play();
            _MessageViewer.BadInputAnimation();
            return;
        }

        if (DEBUG_SKIP_QUESTIONS)
        {
            // With DEBUG_SKIP_QUESTIONS any input, blank or not, is replaced by "exampleText".
            input = "exampleText";
        }

        // The trimmed text is stored twice: under its type, such as "NAME", where {NAME}
        // references read it, and under the node key for catch-up. The dialogue then continues
        // with choice 0.
        input = input.Trim();

        PlayerPrefs.SetString(inputType, input);
        CatchUpConvo_SaveResponse(input);
        DisplayMessage(false, input);
        _MessageViewer.setCustomInputPromptDisplay(false, string.Empty);
        _MessageViewer.setResponseDisplayButtonDisplay(false);
        isAwaitingTypedInput = false;
        Dialoguer.ContinueDialogue(0);
    }

    public void EvaluateCustomResponse(String customResponse)
    {
        // Blank input with DEBUG_SKIP_QUESTIONS is answered as "exampleText" and the dialogue
        // continues. Otherwise the error sound and animation play and the prompt stays open.
        if (customResponse.Trim().Length < 1)
        { //Debug override for not typing text

            if (DEBUG_SKIP_QUESTIONS)
            {
                customResponse = "exampleText";
                DisplayMessage(false, customResponse);
                Debug.Log("Turn off 8");
                _MessageViewer.setCustomInputPromptDisplay(false, string.Empty);
                _MessageViewer.setResponseDisplayButtonDisplay(false);
                TimedInputDisplay.SetActive(false);
                CatchUpConvo_SaveResponse(customResponse);
                isAwaitingTypedInput = false;
                isNPCCurrentlyBusy = false; //In case we had a custom input whithin the NPC_Break

                Dialoguer.ContinueDialogue(0);

            }
            else
            {
                Audio_SoundEffects.clip = AC_error;
                Audio_SoundEffects.Play();
                _MessageViewer.BadInputAnimation();
            }
            return;
        }
        customResponse = customResponse.Trim();
        // The answer is shown as sent before it is checked, so wrong answers stay in the
        // conversation.
        DisplayMessage(false, customResponse);


        foreach (string userInputLoop in validUserInputs)
        {
            if (isCatchingConvoUp || customResponse.ToLower().Contains(userInputLoop.ToLower()))
            {
                _MessageViewer.setCustomInputPromptDisplay(false, string.Empty);
                _MessageViewer.setResponseDisplayButtonDisplay(false);
                TimedInputDisplay.SetActive(false);
                
                CatchUpConvo_SaveResponse(customResponse);
                isAwaitingTypedInput = false;
                isNPCCurrentlyBusy = false; //In case we had a custom input whithin the NPC_Break
                
                Dialoguer.ContinueDialogue(0);

                return;
            }
        }
        //didnt find any matching input, so show an error...
        Audio_SoundEffects.clip = AC_error;
        // A rejected answer plays the error feedback and steps once through the hints.
        Audio_SoundEffects.Play();
        _MessageViewer.BadInputAnimation();
        DisplayHint();
    }

    /// <summary>
    /// Displays a hint from the NPC when the current input is textual and the player has failed to enter in the proper input.
    /// </summary>
    public void DisplayHint()
    {
        // Treats the current node's choices as an ordered list of hints and advances
        // currentHintIndex on each wrong answer. Outside branched nodes, or after the last hint,
        // only a random rebuttal is shown.
        DialoguerTextPhaseType nodeType = currentDialoguerNodeData.windowType;
        string[] hintCompatibleNodeTexts = currentDialoguerNodeData.choices;

        if (nodeType.Equals(DialoguerTextPhaseType.BranchedText) && currentHintIndex < (hintCompatibleNodeTexts.Length))
        {
            // A choice with '~' ends the hints by taking branch 1, saved as "*No Response*" as when a
            // timed input runs out. A choice with '*' advances the index, and a random rebuttal is
            // also shown for this attempt.
            if (hintCompatibleNodeTexts[currentHintIndex].IndexOf("~") != -1)
            {// This is not a valid hint, move to next option (this is found in Chapter1)

                Debug.Log("Turn off    10");
                _MessageViewer.setCustomInputPromptDisplay(false, string.Empty);
                _MessageViewer.setResponseDisplayButtonDisplay(false);
                TimedInputDisplay.SetActive(false);
                isAwaitingTypedInput = false;
                isNPCCurrentlyBusy = false; //In case the hints ran out within a timed input
                // The method does not return after taking branch 1 here, so a random rebuttal is
                // still shown.
                CatchUpConvo_SaveResponse("*No Response*");
                Dialoguer.ContinueDialogue(1);


            }
            else if (hintCompatibleNodeTexts[currentHintIndex].IndexOf("*") != -1) // Skip showing this
            {
                currentHintIndex++;
            }
            else
            {
                // A plain choice is shown as the NPC's hint, and this attempt gets no rebuttal.
                DisplayMessage(true, hintCompatibleNodeTexts[currentHintIndex]);
                currentHintIndex++;
                return;
            }
        }
        string[] readableStrings = {
            "No, that's not quite right.",
            "Not exactly.",
            "That does not look right",
            "Sorry, that's not right.",
            "No that's wrong."};

        // Integer Random.Range excludes its maximum, so the index runs from 0 to 4.
        DisplayMessage(true, readableStrings[UnityEngine.Random.Range(0, readableStrings.Length)]);
    }

    /// <summary>
    /// Upon exiting the main menu, and a chapter is selected, begin the game flow for the selected chapter.
    /// </summary>
    public void SelectChapter(int selectedChapter)
    {
        // Clears every pending and running wait or prompt flag so the new chapter starts with none
        // left over.
        willRequestCustomInput = false;
        willRequestTimeLimitInput = false;
        willNPCBeBusy = false;
        isAwaitingTypedInput = false;
        // Messages still queued and a break or timed input still running belong to the chapter left.
        npcMessages.Clear();
        isNPCCurrentlyBusy = false;
        NPCBusyDisplay.SetActive(false);
        TimedInputDisplay.SetActive(false);

        // Stopping coroutines halts any message display, intro step or ending still running before
        // the panes are cleared.
        StopAllCoroutines();
        credits.SetActive(false);
        ClearConversationContentPane();
        ClearResponsesContentPane();
        _MessageViewer.ScrollToTop();
        _MessageViewer.resetMessageDisplay();
        _MessageViewer.resetResponseDisplay();
        _MessageViewer.setResponseDisplayButtonDisplay(false);
        UpdateChapterSelection();
        // The chapter starts only after the fade transition finishes.
        StartCoroutine(SelectChapterThenBeginDialogue(selectedChapter));
    }

    internal IEnumerator SelectChapterThenBeginDialogue(int selectedChapter)
    {
        Debug.Log("Telling to start dialogue");
       
        // Yielding on the started coroutine waits for TransitionDisplays to end before
        // StartDialogue. GetHashCode on an int-based enum gives its numeric value, so
        // SelectChapter is index 5 and InGame is 0.
        yield return StartCoroutine(TransitionDisplays(Displays.SelectChapter.GetHashCode(), Displays.InGame.GetHashCode()));
        
        StartDialogue(selectedChapter);
        currentState = GameState.InGame;
    }

    public float getTransitionDelay()
    {
        // Returns 0 during catch-up so replay runs without pauses.
        if (isCatchingConvoUp)
        {
            return 0;
        }
        return DEFAULT_TRANSITION_DELAY;
    }

    private IEnumerator TransitionDisplays(int fadingOutIndex, int fadingInIndex)
    {
        // The email prompt appears on the first transition after the ending finished.
        if (gameEndedSoPromptEmailUs){
            _MessageViewer.EmailUsDisplay();
            gameEndedSoPromptEmailUs = false;
        }

        // Fades out, waits the transition delay, swaps the displays, then fades in; InGame, index
        // 0, is never deactivated here.
        GetComponent<Fading>().BeginFade(false);
        yield return new WaitForSeconds(getTransitionDelay());
        if (fadingOutIndex != Displays.InGame.GetHashCode())
        {
            gameDisplays.ElementAt(fadingOutIndex).SetActive(false);
        }
        
        // gameDisplays must follow the Displays order, since enum values index it directly.
        gameDisplays.ElementAt(fadingInIndex).SetActive(true);

       
        GetComponent<Fading>().BeginFade(true);
    }

    public void TransitionDisplays(string displayToLeave, string displayToEnter)
    {
        // Matches the names to Displays members by exact, case-sensitive name, so "Settings" gives
        // 2. If either name is unknown, or both names are the same so that the else-if never sets
        // the second, it logs and transitions InGame to InGame, which only reactivates InGame.
        int displayToLeaveIndex = -1;
        int displayToEnterIndex = -1;

        foreach (Displays curDisplay in Enum.GetValues(typeof(Displays)))
        {
            if (curDisplay.ToString().Equals(displayToLeave))
            {
                displayToLeaveIndex = curDisplay.GetHashCode();
            }
            else if (curDisplay.ToString().Equals(displayToEnter))
            {
                displayToEnterIndex = curDisplay.GetHashCode();
            }
        }
        if (displayToLeaveIndex == -1 || displayToEnterIndex == -1)
        {
            displayToLeaveIndex = Displays.InGame.GetHashCode();
            displayToEnterIndex = Displays.InGame.GetHashCode();
            Debug.LogError("Scenes to transition to/from not recognized.");
        }

        StartCoroutine(TransitionDisplays(displayToLeaveIndex, displayToEnterIndex));
    }

    private enum Displays
    {
        /// <summary>
        /// This order sets the gameDisplays indexes, from InGame at 0 to Hints at 7.
        /// </summary>
        InGame, MainMenu, Settings, Credits, Upgrade, SelectChapter, LoadingScreen, Hints
    }

    private enum GameState
    {
        Introduction, InGame, EndGame
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Queues each message, plus the stack trace for exceptions, then rebuilds myLog from every
        // queued entry, so OnGUI shows the whole history.
        myLog = logString;
        string newString = "\n [" + type + "] : " + myLog;
        myLogQueue.Enqueue(newString);
        if (type == LogType.Exception)
        {
            newString = "\n" + stackTrace;
            myLogQueue.Enqueue(newString);
        }
        myLog = string.Empty;
        foreach (string mylog in myLogQueue)
        {
            myLog += mylog;
        }
    }

    void OnGUI()
    {
        // Draws the collected log on each GUI pass while the component is active.
        GUILayout.Label(myLog);
    }
}
