/*
 * Raises OnPlayerEntered whenever a collider tagged Player enters this object's trigger collider.
 */
using System;
using UnityEngine;

public class DialogueTriggerZoneListener : MonoBehaviour
{
    public event Action OnPlayerEntered;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            OnPlayerEntered?.Invoke();
        }
    }
}
