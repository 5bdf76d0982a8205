using System;
using System.Collections;
using UnityEngine;

public class TransitionController : MonoBehaviour
{
    public GameObject transitionPanel;
    public float transitionDuration = 1f;

    private int transitionsRunning;

    /// <summary>
    /// The action runs before the first yield, so whatever follows the StartCoroutine call in the
    /// same frame already sees its result; the panel stays up until the last transition running
    /// has lasted its duration.
    /// </summary>
    public IEnumerator PerformWithTransition(Action action)
    {
        transitionsRunning++;
        transitionPanel.SetActive(true);
        action();
        yield return new WaitForSeconds(transitionDuration);
        transitionsRunning--;
        if (transitionsRunning == 0)
        {
            transitionPanel.SetActive(false);
        }
    }
}
