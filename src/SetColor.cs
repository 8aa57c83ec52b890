using UnityEngine;

/// <summary>
/// Paints a wall piece: its renderer's first material takes color1, the second color2.
/// </summary>
public class SetColor : MonoBehaviour
{
    public void ChangeColors(Color color1, Color color2)
    {
        Material[] materials = GetComponent<Renderer>().materials;
        materials[0].color = color1;
        materials[1].color = color2;
    }
}
