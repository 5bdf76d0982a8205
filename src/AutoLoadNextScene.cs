/*
 * Waits delayInSeconds after start, then loads the scene with the next build index, or only logs
 * when the active scene is the last one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AutoLoadNextScene : MonoBehaviour
{
    public float delayInSeconds = 0.5f;

    private void Start()
    {
        StartCoroutine(TransitionToNextSceneAfterDelay());
    }

    private IEnumerator TransitionToNextSceneAfterDelay()
    {
        yield return new WaitForSeconds(delayInSeconds);
        LoadNextScene();
    }

    private void LoadNextScene()
    {
        int currentSceneIndex = SceneManager.GetActiveScene().buildIndex;
        int nextSceneIndex = currentSceneIndex + 1;

        // With three scenes in build settings and index 2 active, next is 3, which is not below 3,
        // so nothing loads.
        if (nextSceneIndex < SceneManager.sceneCountInBuildSettings)
        {
            SceneManager.LoadScene(nextSceneIndex);
        }
        else
        {
            Debug.Log("Last scene reached. No more scenes to load.");
        }
    }
}
