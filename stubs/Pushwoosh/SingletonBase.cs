// Stand-in for Pushwoosh's SingletonBase<T>: the one T in the world, made on first use.
using UnityEngine;

public class SingletonBase<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null) instance = (T)FindObjectOfType(typeof(T));
            if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
            return instance;
        }
    }
}
