using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Put on a closable screen: while it is enabled, the back key runs its onBack, the most recently
/// enabled one first. With none enabled the stack is empty and the back key is the app's own.
/// </summary>
public class AndroidBackButton : MonoBehaviour
{
    private static readonly List<AndroidBackButton> s_Stack = new List<AndroidBackButton>();

    public UnityEvent onBack = new UnityEvent();

    public static bool IsStackEmpty()
    {
        return s_Stack.Count == 0;
    }

    private void OnEnable()
    {
        s_Stack.Add(this);
    }

    private void OnDisable()
    {
        s_Stack.Remove(this);
    }

    private void Update()
    {
        if (s_Stack[s_Stack.Count - 1] == this && Input.GetKeyUp(KeyCode.Escape))
        {
            onBack.Invoke();
        }
    }
}
