/*
 * Raises OnActivated each time this component or its object becomes enabled.
 */
using System;
using UnityEngine;

public class DialogueActivationTrigger : MonoBehaviour
{
    public event Action OnActivated;

    private void OnEnable()
    {
        OnActivated?.Invoke();
    }
}
