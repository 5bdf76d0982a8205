/*
 * Starts a coroutine in Start that waits one second of scaled game time and then asks the
 * application to quit.
 */
using UnityEngine;
using System.Collections;

public class QuitGameAfterDelay : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(QuitAfterDelay(1f));
    }

    IEnumerator QuitAfterDelay(float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);
        QuitGame();
    }

    void QuitGame()
    {
        Application.Quit();
    }
}
