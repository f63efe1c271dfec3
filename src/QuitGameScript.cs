/*
 * Quits the application as soon as this component is enabled.
 */
using UnityEngine;

public class QuitGameScript : MonoBehaviour {
    private void OnEnable()
    {
        Application.Quit();
    }
}
