using System;
using UnityEngine;

/// <summary>
/// The player; only its arrival at the finish is written here.
/// </summary>
public class ControlPlayer : MonoBehaviour
{
    public static event Action OnLevelFinished;

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Finish"))
        {
            OnLevelFinished?.Invoke();
        }
    }
}
