using UnityEngine;
using UnityEngine.UI;

public class SpeechBubbleController : MonoBehaviour
{
    public GameObject speechBubble;
    public Text speechText;
    public float displayTime = 2f;

    private float hideTime;

    public void DisplaySpeechBubble(string message)
    {
        speechText.text = message;
        speechBubble.SetActive(true);
        hideTime = Time.time + displayTime;
    }

    void Update()
    {
        if (speechBubble.activeSelf && Time.time >= hideTime)
        {
            speechBubble.SetActive(false);
        }
    }
}
