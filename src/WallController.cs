using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves a wall, or turns a zone's section, with a tween.
/// </summary>
public class WallController : MonoBehaviour
{
    public void MoveUpToPos(float time, Vector3 pos)
    {
        transform.DOLocalMove(pos, time);
    }

    public void RotateTo(float time, Quaternion rotation)
    {
        transform.DOLocalRotateQuaternion(rotation, time);
    }
}
