/*
 * Keeps two copies of every option: preview values, which the sliders and arrow buttons edit, and
 * applied values, which are saved to PlayerPrefs and pushed to the engine. Awake builds the
 * resolution list, loads the applied values and applies them. Start wires up the UI and copies
 * applied into preview. Apply copies preview into applied, then saves and applies it; Back copies
 * applied back over preview; Defaults changes preview only. One static Instance is kept so
 * PauseManager can reach it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class OptionsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Any later copy destroys its own GameObject in Awake, so
    /// this keeps pointing at the first one.
    /// </summary>
    public static OptionsManager Instance { get; private set; }

    [Header("Volume Settings")]
    [Tooltip("Slider range should be set to 0 - 100 in the Inspector")]
    public Slider volumeSlider;
    [Tooltip("How much louder it gets at 100. Set to 4 for a massive boost.")]
    public float volumeBoostMax = 4f;

    [Header("Mouse Sensitivity")]
    [Tooltip("Slider range should be set to 0 - 200 in the Inspector")]
    public Slider sensitivitySlider;

    [Header("Quality Settings UI")]
    public Button qualityPrevBtn;
    public Button qualityNextBtn;
    public Text qualityText;

    [Header("Resolution Settings UI")]
    public Button resolutionPrevBtn;
    public Button resolutionNextBtn;
    public Text resolutionText;

    [Header("Fullscreen Settings UI")]
    public Button fullscreenPrevBtn;
    public Button fullscreenNextBtn;
    public Text fullscreenText; 

    [Header("Action Buttons")]
    public Button applyButton;
    public Button backButton;
    public Button defaultButton;

    [Header("Scene References")]
    [Tooltip("Assign this in game scenes to easily transition back to the pause menu")]
    public PauseManager pauseManager; 

    [Header("Available Resolutions")]
    [HideInInspector] public ResolutionOption[] resolutions;
    
    /// <summary>
    /// Applied values are what PlayerPrefs holds and what the engine runs with. The preview values
    /// below reach the engine only through ApplyAndSave.
    /// </summary>
    private float appliedVolume;
    private float appliedSensitivity;
    private int appliedQualityIndex;
    private int appliedResolutionIndex;
    private bool appliedFullscreen;

    private float previewVolume;
    private float previewSensitivity;
    private int previewQualityIndex;
    private int previewResolutionIndex;
    private bool previewFullscreen;

    /// <summary>
    /// Volume 60 maps to listener volume 1, the knee between the plain range and the boosted range.
    /// </summary>
    private const float DEFAULT_VOLUME = 60f;
    private const float DEFAULT_SENSITIVITY = 100f;

    private Resolution nativeResolution;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Ranges are forced here because CalculateAudioListenerVolume assumes 100 is the top of
        // the volume slider, whatever the Inspector says.
        if (volumeSlider != null)
        {
            volumeSlider.minValue = 0;
            volumeSlider.maxValue = 100f;
        }

        if (sensitivitySlider != null)
        {
            sensitivitySlider.minValue = 0;
            sensitivitySlider.maxValue = 200f;
        }

        // Order matters: the default resolution index searches resolutions for nativeResolution,
        // so both must be set before LoadSettings, which may fall back to that default.
        InitializeResolutions();
        nativeResolution = Screen.currentResolution;
        LoadSettings();
        ApplyToGameEngine();
    }

    void InitializeResolutions()
    {
        Resolution[] screenRes = Screen.resolutions;
        List<ResolutionOption> uniqueRes = new List<ResolutionOption>();

        // Screen.resolutions can list the same size several times with different refresh rates.
        // Only the first entry for each width and height pair is kept, in the order reported.
        foreach (var res in screenRes)
        {
            bool alreadyExists = false;
            foreach (var existing in uniqueRes)
            {
                if (existing.width == res.width && existing.height == res.height)
                {
                    alreadyExists = true;
                    break;
                }
            }

            if (!alreadyExists)
            {
                ResolutionOption newRes = new ResolutionOption();
                newRes.width = res.width;
                newRes.height = res.height;
                uniqueRes.Add(newRes);
            }
        }

        // Guarantees at least one entry, so indexing resolutions[Length - 1] always has a target.
        if (uniqueRes.Count == 0)
        {
            ResolutionOption fallback = new ResolutionOption();
            fallback.width = 1920;
            fallback.height = 1080;
            uniqueRes.Add(fallback);
        }

        resolutions = uniqueRes.ToArray();
    }

    /// <summary>
    /// Runs after Awake has loaded the applied values, so the revert at the end fills the UI with
    /// the saved settings.
    /// </summary>
    void Start()
    {
        if (volumeSlider != null)
            volumeSlider.onValueChanged.AddListener(OnVolumeChanged);

        if (sensitivitySlider != null)
            sensitivitySlider.onValueChanged.AddListener(OnSensitivityChanged);

        if (qualityPrevBtn != null) qualityPrevBtn.onClick.AddListener(() => CycleQuality(-1));
        if (qualityNextBtn != null) qualityNextBtn.onClick.AddListener(() => CycleQuality(1));
        
        if (resolutionPrevBtn != null) resolutionPrevBtn.onClick.AddListener(() => CycleResolution(-1));
        if (resolutionNextBtn != null) resolutionNextBtn.onClick.AddListener(() => CycleResolution(1));

        // Both arrows toggle, since fullscreen has only two states.
        if (fullscreenPrevBtn != null) fullscreenPrevBtn.onClick.AddListener(ToggleFullscreenPreview);
        if (fullscreenNextBtn != null) fullscreenNextBtn.onClick.AddListener(ToggleFullscreenPreview);

        if (applyButton != null) applyButton.onClick.AddListener(ApplyAndSave);
        if (backButton != null) backButton.onClick.AddListener(OnBackClicked);
        if (defaultButton != null) defaultButton.onClick.AddListener(SetToDefaults);

        RevertToLastApplied();
    }

    void LoadSettings()
    {
        appliedVolume = PlayerPrefs.GetFloat("Opt_Volume", DEFAULT_VOLUME);
        appliedSensitivity = PlayerPrefs.GetFloat("Opt_Sensitivity", DEFAULT_SENSITIVITY);
        
        appliedQualityIndex = PlayerPrefs.GetInt("Opt_Quality", GetDefaultQualityIndex());
        appliedResolutionIndex = PlayerPrefs.GetInt("Opt_Resolution", GetDefaultResolutionIndex());
        // Stored as 1 or 0. A missing key means fullscreen.
        appliedFullscreen = PlayerPrefs.GetInt("Opt_Fullscreen", 1) == 1;
    }

    int GetDefaultQualityIndex()
    {
        // Picks the level named High in any letter case, or else the last level. With Low, Medium,
        // High, Ultra this returns 2; with no names at all it returns 0.
        string[] names = QualitySettings.names;
        for (int i = 0; i < names.Length; i++)
        {
            if (names[i].Equals("High", System.StringComparison.OrdinalIgnoreCase)) 
                return i;
        }
        return Mathf.Max(0, names.Length - 1);
    }

    int GetDefaultResolutionIndex()
    {
        // If no entry matches the native size, falls back to the last entry in the list.
        for (int i = 0; i < resolutions.Length; i++)
        {
            if (resolutions[i].width == nativeResolution.width && resolutions[i].height == nativeResolution.height)
                return i;
        }
        return resolutions.Length - 1; 
    }

    void ApplyToGameEngine()
    {
        AudioListener.volume = CalculateAudioListenerVolume(appliedVolume);

        // Sensitivity reaches only a ThirdPersonController found at this moment. If none is found,
        // only the stored value changes.
        ThirdPersonController player = FindObjectOfType<ThirdPersonController>();
        if (player != null)
        {
            player.mouseSensitivity = appliedSensitivity;
        }
        
        QualitySettings.SetQualityLevel(appliedQualityIndex, true);
        
        // A saved index can exceed the current list. It is pulled down to the last entry, and that
        // clamped value stays in appliedResolutionIndex.
        if (appliedResolutionIndex >= resolutions.Length) appliedResolutionIndex = resolutions.Length - 1;
        ResolutionOption res = resolutions[appliedResolutionIndex];
        FullScreenMode mode = appliedFullscreen ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed;
        Screen.SetResolution(res.width, res.height, mode);
    }

    float CalculateAudioListenerVolume(float sliderValue)
    {
        // Up to 60 the mapping is linear, so 30 gives 0.5. Above 60, the remaining 40 points
        // become a phase from 0 to 1, which is squared: 80 gives phase 0.5, squared 0.25, and
        // Lerp(1, 4, 0.25) = 1.75 with the default boost. 100 gives 4.
        if (sliderValue <= DEFAULT_VOLUME)
        {
            return Mathf.Lerp(0f, 1f, sliderValue / DEFAULT_VOLUME);
        }
        else
        {
            float boostPhase = (sliderValue - DEFAULT_VOLUME) / (100f - DEFAULT_VOLUME);
            return Mathf.Lerp(1f, volumeBoostMax, boostPhase * boostPhase);
        }
    }

    void UpdateUI()
    {
        // SetValueWithoutNotify keeps the slider listeners from firing, so a refresh does not
        // re-enter OnVolumeChanged or OnSensitivityChanged.
        if (volumeSlider != null) volumeSlider.SetValueWithoutNotify(previewVolume);
        if (sensitivitySlider != null) sensitivitySlider.SetValueWithoutNotify(previewSensitivity);

        if (qualityText != null) qualityText.text = QualitySettings.names[previewQualityIndex];
        
        if (resolutionText != null)
        {
            if (previewResolutionIndex >= resolutions.Length) previewResolutionIndex = resolutions.Length - 1;
            resolutionText.text = resolutions[previewResolutionIndex].ToString();
        }

        if (fullscreenText != null) fullscreenText.text = previewFullscreen ? "ON" : "OFF";
    }

    /// <summary>
    /// Slider moves change only the preview; nothing reaches AudioListener or the player until
    /// Apply.
    /// </summary>
    void OnVolumeChanged(float value) { previewVolume = value; }
    void OnSensitivityChanged(float value) { previewSensitivity = value; }

    void CycleQuality(int direction)
    {
        previewQualityIndex += direction;
        // Wraps at both ends: with four levels, stepping forward from 3 gives 0 and stepping back
        // from 0 gives 3.
        if (previewQualityIndex < 0) previewQualityIndex = QualitySettings.names.Length - 1;
        if (previewQualityIndex >= QualitySettings.names.Length) previewQualityIndex = 0;
        UpdateUI();
    }

    void CycleResolution(int direction)
    {
        previewResolutionIndex += direction;
        if (previewResolutionIndex < 0) previewResolutionIndex = resolutions.Length - 1;
        if (previewResolutionIndex >= resolutions.Length) previewResolutionIndex = 0;
        UpdateUI();
    }

    void ToggleFullscreenPreview()
    {
        previewFullscreen = !previewFullscreen;
        UpdateUI();
    }

    /// <summary>
    /// Preview becomes applied, is written and flushed with PlayerPrefs.Save, then is applied to
    /// the engine. The pause menu returns to its main page if a PauseManager is assigned.
    /// </summary>
    public void ApplyAndSave()
    {
        appliedVolume = previewVolume;
        appliedSensitivity = previewSensitivity;
        appliedQualityIndex = previewQualityIndex;
        appliedResolutionIndex = previewResolutionIndex;
        appliedFullscreen = previewFullscreen;

        PlayerPrefs.SetFloat("Opt_Volume", appliedVolume);
        PlayerPrefs.SetFloat("Opt_Sensitivity", appliedSensitivity);
        PlayerPrefs.SetInt("Opt_Quality", appliedQualityIndex);
        PlayerPrefs.SetInt("Opt_Resolution", appliedResolutionIndex);
        PlayerPrefs.SetInt("Opt_Fullscreen", appliedFullscreen ? 1 : 0);
        PlayerPrefs.Save();

        ApplyToGameEngine();

        if (pauseManager != null)
            pauseManager.ReturnToMainPausePage();
    }

    /// <summary>
    /// Throws away unapplied edits. Called by Start, by the Back button, and by PauseManager when
    /// Escape leaves the options page.
    /// </summary>
    public void RevertToLastApplied()
    {
        previewVolume = appliedVolume;
        previewSensitivity = appliedSensitivity;
        previewQualityIndex = appliedQualityIndex;
        previewResolutionIndex = appliedResolutionIndex;
        previewFullscreen = appliedFullscreen;

        UpdateUI();
    }

    void OnBackClicked()
    {
        RevertToLastApplied();
        if (pauseManager != null)
            pauseManager.ReturnToMainPausePage();
    }

    /// <summary>
    /// Changes preview only, so defaults take effect and persist only after Apply; Back discards
    /// them.
    /// </summary>
    public void SetToDefaults()
    {
        previewVolume = DEFAULT_VOLUME;
        previewSensitivity = DEFAULT_SENSITIVITY;
        previewQualityIndex = GetDefaultQualityIndex();
        previewResolutionIndex = GetDefaultResolutionIndex();
        previewFullscreen = true;

        UpdateUI();
    }

    [System.Serializable]
    public struct ResolutionOption
    {
        public int width;
        public int height;

        public override string ToString()
        {
            return string.Format("{0} x {1}", width, height);
        }
    }
}
