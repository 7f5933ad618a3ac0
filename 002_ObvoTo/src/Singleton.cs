/*
 * Gives each T one shared instance: the cached one, else the first T found in the scene, else a
 * new empty GameObject with T added.
 */
using UnityEngine;

/// <summary>
/// シングルトンクラス(MonoBehaviorベース)
/// </summary>
public class Singleton<T> : MonoBehaviour
    where T : MonoBehaviour
{
    static protected T instance;
    static public T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));

                if (instance == null)
                {
                    GameObject obj = new GameObject();
                    instance = obj.AddComponent<T>();
                }
            }
            return instance;
        }
    }

    //明示的な削除
    public void DestroyInstance()
    {
        // Unity's == null then reports the cached reference as null, so Instance searches again.
        Destroy(gameObject);
    }
}
