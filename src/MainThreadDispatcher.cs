using System;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>Runs work queued from any thread on the main thread, in the dispatcher's Update.</summary>
public class MainThreadDispatcher : MonoBehaviour
{
    public static MainThreadDispatcher Instance { get; private set; }

    private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

    public static void Enqueue(Action action)
    {
        if (action != null) queue.Enqueue(action);
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void Update()
    {
        // Only what was queued before this frame's drain started runs now; later work waits a frame.
        int count = queue.Count;
        for (int i = 0; i < count && queue.TryDequeue(out Action action); i++)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
