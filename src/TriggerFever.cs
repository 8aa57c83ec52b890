/*
 * Hides its serialized fever effect object when DisableIt is called.
 */
using UnityEngine;

public class TriggerFever : MySingleton<TriggerFever>
{
    [SerializeField] private GameObject feverEffect = null;

    public void DisableIt()
    {
        feverEffect.SetActive(false);
    }
}
