/*
 * Binds a MonoBehaviour to one schedulable event of type T so that subclasses can display it.
 * SetupLinkObject casts the event with as and runs OnSetup only when the cast succeeds.
 * UpdateLinkObject runs OnUpdate only after such a setup, and both hooks do nothing unless
 * overridden.
 */
using Core;
using System;
using UnityEngine;

public interface IEventLink
{
    Type eventType { get; }

    void SetupLinkObject(ISchedulable sched);
    void UpdateLinkObject();
}

public class EventLinkBase<T>: MonoBehaviour, IEventLink where T : class, ISchedulable
{
    protected T m_Event;

    public Type eventType { get { return typeof(T); } }

    /// <summary>
    /// setup
    /// </summary>
    /// <param name="sched">target event</param>
    public void SetupLinkObject( ISchedulable sched )
    {
        m_Event = sched as T;
        Debug.Assert(m_Event != null, Str.Build(name + " SetupLinkObject.SetupLinkObject() Event data is null"));
        if (m_Event != null)
            OnSetup();
        
    }

    /// <summary>
    /// update
    /// </summary>
    public void UpdateLinkObject()
    {
        if (m_Event != null)
            OnUpdate();
    }

    protected virtual void OnSetup()
    {
    }

    protected virtual void OnUpdate()
    {
    }
}
