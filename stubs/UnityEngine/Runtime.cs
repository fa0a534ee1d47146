// Stand-in for the Unity engine: screen, time, input, settings, logging, random numbers and assets.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
  public static class Screen
  {
    public static int width=1280;
    public static int height=720;
  }

  public static class Time
  {
    public static float deltaTime { get; internal set; }
    public static float timeSinceLevelLoad { get; internal set; }
  }

  public enum KeyCode
  {
    M
  }

  public static class Input
  {
    internal static HashSet<KeyCode> Pressed=new HashSet<KeyCode>();

    /// <summary>
    /// True only in the frame in which the key went down.
    /// </summary>
    public static bool GetKeyDown(KeyCode key)
    {
      return Pressed.Contains(key);
    }
  }

  /// <summary>
  /// Settings kept for the run of the program.
  /// </summary>
  public static class PlayerPrefs
  {
    static Dictionary<string,int> Ints=new Dictionary<string,int>();

    public static int GetInt(string key,int defaultValue)
    {
      int value;
      return Ints.TryGetValue(key,out value) ? value : defaultValue;
    }

    public static void SetInt(string key,int value)
    {
      Ints[key]=value;
    }

    public static void DeleteAll()
    {
      Ints.Clear();
    }
  }

  public static class Debug
  {
    public static void Log(object message)
    {
      System.Console.Out.WriteLine(message);
    }

    public static void LogError(object message)
    {
      System.Console.Error.WriteLine(message);
    }

    public static void LogException(System.Exception exception)
    {
      System.Console.Error.WriteLine(exception);
    }

    /// <summary>
    /// Lines are drawn in the editor's scene view only, which this stand-in has not.
    /// </summary>
    public static void DrawLine(Vector3 start,Vector3 end,Color color,float duration,bool depthTest)
    {
    }
  }

  /// <summary>
  /// A xorshift generator: the same seed gives the same sequence.
  /// </summary>
  public static class Random
  {
    static int Seed;
    static uint State=1;

    public static int seed
    {
      get { return Seed; }
      set
      {
        Seed=value;
        State=(uint)value*2654435761u^0x9E3779B9u;
        if (State==0) State=1;
      }
    }

    /// <summary>
    /// An int from min up to, but not including, max; min when max is not above it.
    /// </summary>
    public static int Range(int min,int max)
    {
      State^=State<<13;
      State^=State>>17;
      State^=State<<5;
      if (max<=min) return min;
      return min+(int)(State%(uint)(max-min));
    }
  }

  public static class Application
  {
    public static string dataPath
    {
      get { return Path.Combine(Directory.GetCurrentDirectory(),"Assets"); }
    }
  }

  public class TextAsset : Object
  {
    public string text;
  }

  public class Material : Object
  {
  }

  /// <summary>
  /// Loads the assets under Assets/Resources by path without extension: .txt files as TextAsset,
  /// .prefab files as blank GameObjects and .mat files as Material.
  /// </summary>
  public static class Resources
  {
    public static Object Load(string path)
    {
      string file=Path.Combine(Application.dataPath,"Resources",path);
      string name=Path.GetFileName(path);
      if (File.Exists(file+".txt")) return new TextAsset { name=name, text=File.ReadAllText(file+".txt") };
      if (File.Exists(file+".prefab")) return new GameObject(name,false);
      if (File.Exists(file+".mat")) return new Material { name=name };
      return null;
    }

    public static Object Load(string path,System.Type systemTypeInstance)
    {
      Object asset=Load(path);
      return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
    }
  }
}
