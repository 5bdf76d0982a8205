using System;
using System.Collections;
using UnityEngine;

public class TransitionController : MonoBehaviour
{
    public GameObject transitionPanel;
    public float transitionDuration = 1f;

    /// <summary>
    /// The action runs before the first yield, so whatever follows the StartCoroutine call in the
    /// same frame already sees its result; the panel stays up for the duration.
    /// </summary>
    public IEnumerator PerformWithTransition(Action action)
    {
        transitionPanel.SetActive(true);
        action();
        yield return new WaitForSeconds(transitionDuration);
        transitionPanel.SetActive(false);
    }
}
