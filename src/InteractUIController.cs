using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fades a shared interaction prompt in/out smoothly instead of snapping it
/// with SetActive. Multiple InteractorScripts can claim the same instance
/// (the default "InteractUI" prompt is shared):
/// it only fades out again once NOTHING is claiming it anymore.
///
/// Attach this to a UI GameObject that has a CanvasGroup component.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class InteractUIController : MonoBehaviour
{
    [Tooltip("Alpha change per second, both fading in and out.")]
    public float fadeSpeed = 8f;

    [Tooltip("Disable raycast blocking / interactable while hidden, so an invisible UI can't eat clicks.")]
    public bool manageInteractivity = true;

    private CanvasGroup canvasGroup;
    /// <summary>
    /// A set, so a repeated Claim from the same interactor counts once and one Release clears it.
    /// </summary>
    private readonly HashSet<InteractorScript> claimants = new HashSet<InteractorScript>();

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void Claim(InteractorScript source)
    {
        claimants.Add(source);
    }

    public void Release(InteractorScript source)
    {
        claimants.Remove(source);
    }

    private void Update()
    {
        // CanvasGroup has no built-in alpha fade, so we drive it manually
        // with MoveTowards (no damping/overshoot -> a clean, constant fade).
        float targetAlpha = claimants.Count > 0 ? 1f : 0f;
        // At fadeSpeed 8, a full fade from 0 to 1 takes 1/8 s, whatever the frame rate.
        canvasGroup.alpha = Mathf.MoveTowards(
            canvasGroup.alpha,
            targetAlpha,
            Time.deltaTime * fadeSpeed
        );

        if (!manageInteractivity)
        {
            return;
        }

        // The prompt stops blocking clicks while it is almost invisible, not only once alpha
        // reaches exactly zero.
        bool shouldBlock = canvasGroup.alpha > 0.01f;
        canvasGroup.interactable = shouldBlock;
        canvasGroup.blocksRaycasts = shouldBlock;
    }

    /// <summary>
    /// When the prompt is disabled every claim is dropped, so it starts hidden when enabled again.
    /// </summary>
    private void OnDisable()
    {
        claimants.Clear();
    }
}
