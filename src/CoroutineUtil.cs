using UnityEngine;

/// <summary>
/// The one hidden object whose MonoBehaviour runs coroutines for code that is not a MonoBehaviour.
/// </summary>
public class CoroutineUtil : MonoBehaviour
{
    static CoroutineUtil instance;

    public static void InitInstance()
    {
        if (instance == null)
        {
            var go = new GameObject("CoroutineUtil");
            go.hideFlags = HideFlags.DontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<CoroutineUtil>();
        }
    }
}
