/*
 * Remembers each child's local position and rotation when Awake runs, and on ResetFrags moves each
 * recorded child back and reactivates it. The arrays are sized from the child count at Awake, so
 * ResetFrags needs Awake first and restores only the children that existed then, by index.
 */
using UnityEngine;

/// <summary>
/// A breakable wall whose children are its fragments; ResetFrags puts them back whole.
/// </summary>
public class FraggedController : MonoBehaviour
{
    private Vector3[] fragPositions;
    private Quaternion[] fragRotations;

    void Awake()
    {
        fragPositions = new Vector3[transform.childCount];
        fragRotations = new Quaternion[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            fragPositions[i] = transform.GetChild(i).localPosition;
            fragRotations[i] = transform.GetChild(i).localRotation;
        }
    }

    public void ResetFrags()
    {
        for (int i = 0; i < fragPositions.Length; i++)
        {
            Transform frag = transform.GetChild(i);
            frag.localPosition = fragPositions[i];
            frag.localRotation = fragRotations[i];
            frag.gameObject.SetActive(true);
        }
    }
}
