/*
 * Provides a lazy singleton for Unity components. The first read of Instance takes the first
 * matching object in the scene and logs an error if there are several. When there is none, it
 * creates a GameObject named '_' plus the type name and adds the component to it.
 */
using UnityEngine;

namespace ChatBox;

internal class Singleton<T> : MonoBehaviour where T : Component
{
    private static T _instance;
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                T[] objects = FindObjectsOfType(typeof(T)) as T[];

                if (objects.Length > 0)
                    _instance = objects[0];

                if (objects.Length > 1)
                    ChatBox.logger.LogError("There is more than one " + typeof(T).Name + " in the scene.");

                if (_instance == null)
                {
                    GameObject go = new();
                    go.name = "_" + typeof(T).Name;
                    _instance = go.AddComponent<T>();
                }
            }

            return _instance;

        }
    }
}
