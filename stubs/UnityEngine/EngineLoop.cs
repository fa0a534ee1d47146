// Stand-in for the Unity engine: the frame loop that the engine runs over the scene's scripts.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
  /// <summary>
  /// The host drives the scene through this class: it presses keys and runs frames. Each frame
  /// calls Start once on every new MonoBehaviour, then Update on all, then OnGUI on all.
  /// </summary>
  public static class EngineLoop
  {
    /// <summary>
    /// The key counts as pressed in the next frame only.
    /// </summary>
    public static void PressKey(KeyCode key)
    {
      Input.Pressed.Add(key);
    }

    public static void RunFrame(float deltaTime)
    {
      Time.deltaTime=deltaTime;
      Time.timeSinceLevelLoad+=deltaTime;

      List<MonoBehaviour> behaviours=new List<MonoBehaviour>();
      foreach (GameObject g in GameObject.Live.ToArray())
      foreach (Component c in g.components)
      {
        if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
      }

      foreach (MonoBehaviour b in behaviours)
      {
        if (b.started) continue;
        b.started=true;
        Call(b,"Start");
      }
      foreach (MonoBehaviour b in behaviours) Call(b,"Update");
      GUI.Drawn.Clear();
      foreach (MonoBehaviour b in behaviours)
      {
        GUI.color=Color.white;
        Call(b,"OnGUI");
      }
      Input.Pressed.Clear();
    }

    /// <summary>
    /// Unloads the scene: its objects, its time, pending keys and the GUI record.
    /// </summary>
    public static void Reset()
    {
      GameObject.Live.Clear();
      Time.deltaTime=0;
      Time.timeSinceLevelLoad=0;
      Input.Pressed.Clear();
      GUI.Drawn.Clear();
    }

    /// <summary>
    /// An exception thrown by one callback is logged, and the frame goes on with the next.
    /// </summary>
    static void Call(MonoBehaviour behaviour,string method)
    {
      MethodInfo m=behaviour.GetType().GetMethod(method,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic,null,System.Type.EmptyTypes,null);
      if (m==null) return;
      try
      {
        m.Invoke(behaviour,null);
      }
      catch (TargetInvocationException e)
      {
        Debug.LogException(e.InnerException);
      }
    }
  }
}
