/*
 * Gives each derived component a static Instance that looks up the scene's object of type T on
 * first access, caches it, and logs an error if none exists.
 */
using UnityEngine;

public class MySingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
                {
                    Debug.LogError("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
                }
            }

            return instance;
        }
    }
}
