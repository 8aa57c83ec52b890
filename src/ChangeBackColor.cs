using DG.Tweening;
using UnityEngine;

/// <summary>
/// Sits on the camera and turns its background colour.
/// </summary>
public class ChangeBackColor : MySingleton<ChangeBackColor>
{
    public void DoChangeColor(float time)
    {
        GetComponent<Camera>().DOColor(Random.ColorHSV(0f, 1f, 0.5f, 1f, 0.5f, 1f), time);
    }
}
