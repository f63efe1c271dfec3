/*
 * Plays a list of dialogue lines in a typewriter-style text box, started by triggers hooked up per
 * line at Start. Trigger callbacks only record a line index. Update moves those indexes into a
 * first-in-first-out queue, and TryPlayNextPending starts one PlaySequence at a time, guarded by
 * _isPlaying. A sequence plays its starting line, then continues through each following
 * non-standalone line: it shows the speaker, types the text with talk sounds, waits for a key or a
 * timer, and fires delayed on/off events. At the end it hides the UI, releases any player freeze
 * and pulls the next queued line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogueManager : MonoBehaviour
{
    /// <summary>
    /// A GameObject set active or inactive delay seconds after its line starts or ends, without
    /// holding up the dialogue.
    /// </summary>
    [Serializable]
    public class DialogueEvent
    {
        public GameObject targetObject;
        public float delay;
        public bool activate = true;
    }

    /// <summary>
    /// Standalone lines can start a sequence from their triggerObject; other lines play only
    /// straight after the line before them.
    /// </summary>
    [Serializable]
    public class DialogueLine
    {
        public GameObject triggerObject;
        
        [Space(5)]
        public bool autoScroll;
        public bool useCustomSpeed;
        
        [Space(5)] 
     
        public bool freezePlayer;

        /// <summary>
        /// Set when a line is taken from the queue or chained into a sequence, so each line plays
        /// at most once; nothing here clears it.
        /// </summary>
        [HideInInspector] public bool hasPlayed;

        public string speakerName = "";
        [TextArea(2, 5)] public string lineText = "";
        
        [Space(5)]
        public bool isStandalone = true;

        /// <summary>
        /// Characters per second, used only when useCustomSpeed is set; otherwise
        /// defaultTypingSpeed applies.
        /// </summary>
        public float customTypingSpeed = 24f;
        [Space(5)]
        public List<DialogueEvent> onStartEvents = new List<DialogueEvent>();
        public List<DialogueEvent> onEndEvents = new List<DialogueEvent>();
    }

    [Header("Typing Settings")]
    public float defaultTypingSpeed = 24f;
    /// <summary>
    /// Seconds to wait after an autoScroll line finishes typing; lines that wait for a key press
    /// ignore it.
    /// </summary>
    public float linePauseAfterTyping = 1.5f;

    [Header("Global Database")]
    public DialogueCharacterDatabase characterDB;

    [Header("Player Control")]
    public GameObject playerFreezeStateObject;
    
    /// <summary>
    /// When set, every line counts as freezing, as if each had freezePlayer checked.
    /// </summary>
    public bool freezePlayerAllLines = false;

    [Header("Dialogue Sequence")]
    public List<DialogueLine> dialogueLines = new List<DialogueLine>();

    private GameObject _uiRoot;
    private Text _lineText;      
    private Text _nameText;      
    private GameObject _advanceIndicator; 

    private AudioSource _audioSource;

    /// <summary>
    /// Filled by trigger callbacks; being a set, repeated firings of one line before the next
    /// Update collapse into one entry.
    /// </summary>
    private HashSet<int> _triggeredLines = new HashSet<int>();
    /// <summary>
    /// Ordered queue of line indexes waiting to play; entry 0 goes next.
    /// </summary>
    private List<int> _pendingLines = new List<int>();
    private bool _isPlaying;

    private void Start()
    {
        FindUIComponents();
        RegisterTriggers();
        _audioSource = GetComponent<AudioSource>();
        
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        // Fully 2D, so talk sounds play at the same volume wherever the manager sits relative to
        // the listener.
        _audioSource.spatialBlend = 0f; 

        if (_uiRoot != null) _uiRoot.SetActive(false);
    }

    private void FindUIComponents()
    {
        // Each UI piece is looked up by a primary tag, then a fallback tag; inactive objects
        // count, so the UI can start disabled in the scene.
        _uiRoot = SafeFind("DialugeUI", "DialogueUI");
        if (_uiRoot == null)
        {
            Debug.LogWarning("[DialogueManager] No GameObject tagged 'DialogueUI' found — the dialogue box won't show/hide.");
        }

        GameObject textObj = SafeFind("DialugeText", "DialogueText");
        if (textObj == null)
        {
            Debug.LogWarning("[DialogueManager] No GameObject tagged 'DialogueText' found — dialogue text won't display.");
        }
        else
        {
            _lineText = textObj.GetComponent<Text>();
            if (_lineText == null)
            {
                Debug.LogWarning($"[DialogueManager] '{textObj.name}' is tagged 'DialogueText' but has no UnityEngine.UI.Text component — is it a TextMeshPro object instead?");
            }
        }

        GameObject nameObj = SafeFind("DialugeName", "DialogueName");
        if (nameObj == null)
        {
            Debug.LogWarning("[DialogueManager] No GameObject tagged 'DialogueName' found — speaker name won't display.");
        }
        else
        {
            _nameText = nameObj.GetComponent<Text>();
            if (_nameText == null)
            {
                Debug.LogWarning($"[DialogueManager] '{nameObj.name}' is tagged 'DialogueName' but has no UnityEngine.UI.Text component — is it a TextMeshPro object instead?");
            }
        }

        _advanceIndicator = SafeFind("DialugeEnd", "DialogueEnd");
    }

    private GameObject SafeFind(string primaryTag, string fallbackTag)
    {
        GameObject obj = FindInactiveByTag(primaryTag);
        if (obj == null)
        {
            obj = FindInactiveByTag(fallbackTag);
        }
        return obj;
    }

    /// <summary>
    /// Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets; the
    /// hideFlags and scene checks skip anything that is not an ordinary scene object. The result is
    /// the first match, or null if nothing matches or the search throws.
    /// </summary>
    private GameObject FindInactiveByTag(string searchTag)
    {
        try
        {
            Transform[] allTransforms = Resources.FindObjectsOfTypeAll<Transform>();

            foreach (Transform t in allTransforms)
            {
                if (t.hideFlags != HideFlags.None) continue;
                if (!t.gameObject.scene.IsValid()) continue;

                if (t.CompareTag(searchTag))
                {
                    return t.gameObject;
                }
            }
        }
        catch
        { }

        return null;
    }

    private void RegisterTriggers()
    {
        for (int i = 0; i < dialogueLines.Count; i++)
        {
            DialogueLine line = dialogueLines[i];

            // Lines that are not standalone, or have no trigger object, get no trigger and can
            // only play inside a chain.
            if (!line.isStandalone || line.triggerObject == null) continue;

            // The lambdas capture this copy because a for loop's variable is shared by all
            // iterations; capturing i would make every callback add the final count.
            int indexToTrigger = i; 

            // Trigger sources are tried in order and only the first one found is used:
            // InteractorScript, then TriggerScript, then a Collider, and otherwise an activation
            // trigger.
            InteractorScript script = line.triggerObject.GetComponent<InteractorScript>();
            if (script != null)
            {
                script.onInteract += () => _triggeredLines.Add(indexToTrigger);
                continue;
            }

           
            TriggerScript triggerScript = line.triggerObject.GetComponent<TriggerScript>();
            if (triggerScript != null)
            {
                triggerScript.onTrigger += () => _triggeredLines.Add(indexToTrigger);
                continue;
            }

           
            Collider col = line.triggerObject.GetComponent<Collider>();
            if (col != null)
            {
                // The collider is forced into trigger mode so that entering it raises
                // OnTriggerEnter on the listener instead of blocking the player.
                col.isTrigger = true;
                DialogueTriggerZoneListener zone = line.triggerObject.GetComponent<DialogueTriggerZoneListener>();
                if (zone == null) zone = line.triggerObject.AddComponent<DialogueTriggerZoneListener>();

                zone.OnPlayerEntered += () => _triggeredLines.Add(indexToTrigger);
                continue;
            }

           
            DialogueActivationTrigger actTrigger = line.triggerObject.GetComponent<DialogueActivationTrigger>();
            // Fallback: the line is triggered each time this component is later enabled, for
            // example when triggerObject is switched on.
            if (actTrigger == null) actTrigger = line.triggerObject.AddComponent<DialogueActivationTrigger>();

            actTrigger.OnActivated += () => _triggeredLines.Add(indexToTrigger);
        }
    }

    private void Update()
    {
        // While paused, triggered indexes wait in _triggeredLines and no new sequence starts.
        if (PauseManager.IsPaused) return;

        if (_triggeredLines.Count > 0)
        {
            // HashSet order is not defined, so lines triggered in the same frame may queue in any
            // order; lines already played or already queued are dropped.
            foreach (int i in _triggeredLines)
            {
                if (!dialogueLines[i].hasPlayed && !_pendingLines.Contains(i))
                {
                    _pendingLines.Add(i);
                }
            }
            _triggeredLines.Clear();
        }

        TryPlayNextPending();
    }

    /// <summary>
    /// Pops queue entries until it finds one that has not played, marks it played and starts its
    /// sequence; it does nothing while a sequence runs.
    /// </summary>
    private void TryPlayNextPending()
    {
        if (_isPlaying) return;
        if (_pendingLines.Count == 0) return;

        int index = _pendingLines[0];
        _pendingLines.RemoveAt(0);

        // A queued line may have been played inside another chain before its turn, so it is
        // skipped and the next entry is tried.
        if (dialogueLines[index].hasPlayed)
        {
            TryPlayNextPending(); 
            return;
        }

        dialogueLines[index].hasPlayed = true;
        StartCoroutine(PlaySequence(index));
    }

    private IEnumerator PlaySequence(int startIndex)
    {
        if (_isPlaying) yield break;
        _isPlaying = true;

        if (_uiRoot != null) _uiRoot.SetActive(true);

        int current = startIndex;
        bool isPlayerFrozenByDialogue = false; // Track if this specific dialogue sequence froze the player
        
        while (current >= 0 && current < dialogueLines.Count)
        {
            DialogueLine line = dialogueLines[current];

            // The freeze object turns on at the first freezing line and off at the first later
            // non-freezing line; it is touched only if this sequence set it.
            bool shouldFreeze = freezePlayerAllLines || line.freezePlayer;
            
            if (shouldFreeze && !isPlayerFrozenByDialogue && playerFreezeStateObject != null)
            {
                playerFreezeStateObject.SetActive(true);
                isPlayerFrozenByDialogue = true;
            }           
            else if (!shouldFreeze && isPlayerFrozenByDialogue && playerFreezeStateObject != null)
            {
                playerFreezeStateObject.SetActive(false);
                isPlayerFrozenByDialogue = false;
            }

            FireEvents(line.onStartEvents);

            SetupSpeakerUI(line);

            if (_advanceIndicator != null) _advanceIndicator.SetActive(false);

            float speed = line.useCustomSpeed ? line.customTypingSpeed : defaultTypingSpeed;
            DialogueCharacter speaker = GetCharacter(line.speakerName);
            
            // Typing finishes before the wait below begins; a key press during typing only
            // completes the text.
            yield return StartCoroutine(TypeLine(line.lineText, speed, speaker, line.autoScroll));

            if (!line.autoScroll)
            {
                if (_advanceIndicator != null) _advanceIndicator.SetActive(true);
                
                // Skip a frame first, since the press that completed the typing is still reported
                // by GetKeyDown now and must not also advance the line.
                yield return null; 
                while (!WasAdvancePressed())
                {
                    yield return null;
                }
                
                // Another frame passes so that the next line's typing does not read the same press
                // as a skip.
                yield return null; 

                if (_advanceIndicator != null) _advanceIndicator.SetActive(false);
            }
            else
            {
                yield return new WaitForSeconds(linePauseAfterTyping);
            }

            FireEvents(line.onEndEvents);

            int nextIndex = -1; 
            if (current + 1 < dialogueLines.Count && !dialogueLines[current + 1].isStandalone)
            {
                dialogueLines[current + 1].hasPlayed = true;
                nextIndex = current + 1;
            }

            current = nextIndex;
        }

        if (isPlayerFrozenByDialogue && playerFreezeStateObject != null)
        {
            playerFreezeStateObject.SetActive(false);
        }
        
        if (_uiRoot != null) _uiRoot.SetActive(false);
        _isPlaying = false;

        // Starts the next queued line right away instead of waiting for Update.
        TryPlayNextPending();
    }

    private DialogueCharacter GetCharacter(string name)
    {
        if (characterDB == null || characterDB.characters == null) return null;
        // Returns the first character whose name equals the speaker name exactly, or null.
        return characterDB.characters.Find(c => c.characterName == name);
    }

    private void SetupSpeakerUI(DialogueLine line)
    {
        if (_nameText != null)
        {
            DialogueCharacter speakerData = GetCharacter(line.speakerName);
            if (speakerData != null)
            {
                _nameText.text = speakerData.characterName;
                _nameText.color = speakerData.nameColor;
            }
            else
            { 
                // With no matching character, the raw speaker name is shown in white, or "???"
                // when it is empty.
                _nameText.text = string.IsNullOrEmpty(line.speakerName) ? "???" : line.speakerName;
                _nameText.color = Color.white; 
            }
        }
    }

    private IEnumerator TypeLine(string text, float charsPerSecond, DialogueCharacter speaker, bool autoScroll)
    {
        if (_lineText == null) yield break;

        _lineText.text = "";

        if (string.IsNullOrEmpty(text)) yield break;
        // A zero or negative speed would never reveal any text, so it falls back to 24 characters
        // per second.
        if (charsPerSecond <= 0f) charsPerSecond = 24f;

        float elapsed = 0f;
        int total = text.Length;
        int revealed = 0;

        while (revealed < total)
        {
            // Only lines that wait for a key can be skipped; a press shows the whole text at once.
            if (!autoScroll && WasAdvancePressed())
            {
                revealed = total;
                _lineText.text = text;
                break;
            }

            elapsed += Time.deltaTime;
            // The number of characters shown follows total elapsed time, not frame count: at 24
            // per second, 0.1 s gives floor(2.4) = 2 characters, and a slow frame can reveal
            // several at once.
            int charsToReveal = Mathf.Min(Mathf.FloorToInt(elapsed * charsPerSecond), total);
            
            if (charsToReveal > revealed)
            {
                // Each newly revealed character other than a space or newline plays the talk sound
                // once, so sounds can overlap within one frame.
                for (int i = revealed; i < charsToReveal; i++)
                {
                    char currentChar = text[i];
                    
                    if (speaker != null && speaker.talkSFX != null && currentChar != ' ' && currentChar != '\n')
                    { 
                        _audioSource.PlayOneShot(speaker.talkSFX, speaker.sfxVolume);
                    }
                }

                revealed = charsToReveal;
                _lineText.text = text.Substring(0, revealed);
            }

            yield return null;
        }

        _lineText.text = text;
    }

    private static bool WasAdvancePressed()
    {
        // Presses during pause never count, so a line cannot be skipped or advanced while paused.
        if (PauseManager.IsPaused) return false;
        return Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return);
    }

    private void FireEvents(List<DialogueEvent> events)
    {
        if (events == null) return; 
        
        foreach (DialogueEvent evt in events)
        {
            if (evt.targetObject != null)
            {
                // Each event runs in its own coroutine, so delays overlap and the dialogue does
                // not wait for them.
                StartCoroutine(ExecuteEventWithDelay(evt));
            }
        }
    }

    private IEnumerator ExecuteEventWithDelay(DialogueEvent evt)
    {
        if (evt.delay > 0f)
        {
            yield return new WaitForSeconds(evt.delay);
        }

        // Checked again because the target may be destroyed during the wait.
        if (evt.targetObject != null)
        {
            evt.targetObject.SetActive(evt.activate);
        }
    }
}
