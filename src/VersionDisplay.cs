using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class VersionDisplay : MonoBehaviour
{
    [SerializeField]
    private string studioName = "Nordenix";

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Set once at start; runtime changes to studioName won't update the label.
        GetComponent<Text>().text = "By " + studioName + "  -  V" + Application.version;
    }
}
