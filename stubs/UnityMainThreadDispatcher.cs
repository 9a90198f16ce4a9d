// Stand-in for the scene's UnityMainThreadDispatcher (a third-party helper script): queues actions from
// any thread and runs them in its Update on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static readonly Queue<Action> Queue = new Queue<Action>();
    private static UnityMainThreadDispatcher _instance;

    public static UnityMainThreadDispatcher Instance()
    {
        if (_instance == null) _instance = FindObjectOfType<UnityMainThreadDispatcher>();
        if (_instance == null) throw new Exception("UnityMainThreadDispatcher could not find the UnityMainThreadDispatcher object in the scene.");
        return _instance;
    }

    public void Enqueue(Action action)
    {
        lock (Queue) Queue.Enqueue(action);
    }

    private void Update()
    {
        while (true)
        {
            Action action;
            lock (Queue)
            {
                if (Queue.Count == 0) return;
                action = Queue.Dequeue();
            }
            action();
        }
    }

    private void OnDestroy()
    {
        if (_instance == this) _instance = null;
        lock (Queue) Queue.Clear();
    }
}
