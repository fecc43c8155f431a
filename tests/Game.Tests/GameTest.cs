using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game's own start and drives it with the start's input lines, capturing what it
/// prints.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly StringWriter m_output = new StringWriter();
    private readonly TextWriter m_console = Console.Out;

    protected GameTest()
    {
        Console.SetOut(m_output);
        Program.Boot();
    }

    public void Dispose()
    {
        Console.SetOut(m_console);
    }

    protected string Output
    {
        get { return m_output.ToString(); }
    }

    /// <summary>
    /// What the lines print.
    /// </summary>
    protected string Run(params string[] lines)
    {
        int start = m_output.GetStringBuilder().Length;
        foreach (string line in lines)
        {
            Program.Execute(line);
        }
        return m_output.ToString().Substring(start);
    }

    /// <summary>
    /// From the menu into SceneGame, waiting in Join.
    /// </summary>
    protected void ToGame()
    {
        Run("150", "1 Return", "200");
    }

    /// <summary>
    /// The keyboard joins team 0 and the first gamepad team 1, and the match starts.
    /// </summary>
    protected void StartMatch()
    {
        ToGame();
        Run("1 U", "1", "1 pad1.Action1", "200");
    }

    protected static T Find<T>() where T : Object
    {
        return Object.FindObjectOfType<T>();
    }

    protected static T Get<T>(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo info = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                return (T)info.GetValue(target);
            }
        }
        throw new ArgumentException(field);
    }

    protected static string State(string objectName)
    {
        GameObject go = GameObject.Find(objectName);
        AnimStateMachine anim = go.GetComponent<AnimStateMachine>();
        return (anim != null) ? anim.GetStateName() : go.GetComponent<MenuStateMachine>().GetStateName();
    }
}
