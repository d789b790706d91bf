using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions handed over from other threads (timers, network callbacks) on the main thread, in
/// the order they were queued, during its Update. QueueEvent may be called from any thread.
/// </summary>
public class MainThreadManager : MonoBehaviour
{
    private static MainThreadManager _instance;
    private readonly Queue<Action> _queue = new Queue<Action>();
    private readonly List<Action> _running = new List<Action>();

    public static MainThreadManager Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
    }

    public void QueueEvent(Action action)
    {
        if (action == null)
        {
            return;
        }
        lock (_queue)
        {
            _queue.Enqueue(action);
        }
    }

    /// <summary>
    /// Takes what is queued now; an action queued while these run waits for the next frame. One
    /// action that throws does not stop the others.
    /// </summary>
    void Update()
    {
        lock (_queue)
        {
            while (_queue.Count > 0)
            {
                _running.Add(_queue.Dequeue());
            }
        }
        for (int i = 0; i < _running.Count; i++)
        {
            try
            {
                _running[i]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        _running.Clear();
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
