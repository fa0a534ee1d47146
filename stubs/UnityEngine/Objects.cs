// Stand-in for the Unity engine: scene objects, their components and the camera.
using System.Collections.Generic;

namespace UnityEngine
{
  public class Object
  {
    public string name;

    /// <summary>
    /// Clones a GameObject, with copies of its components, into the scene.
    /// </summary>
    public static Object Instantiate(Object original,Vector3 position,Quaternion rotation)
    {
      GameObject source=(GameObject)original;
      GameObject clone=new GameObject(source.name+"(Clone)");
      clone.tag=source.tag;
      clone.isStatic=source.isStatic;
      for (int i=1;i<source.components.Count;i++)
      {
        Component c=source.components[i].Copy();
        c.gameObject=clone;
        clone.components.Add(c);
      }
      clone.transform.position=position;
      clone.transform.rotation=rotation;
      return clone;
    }

    /// <summary>
    /// Takes a GameObject out of the scene; GameObject.Find no longer sees it.
    /// </summary>
    public static void DestroyObject(Object obj)
    {
      GameObject.Live.Remove(obj as GameObject);
    }
  }

  public class GameObject : Object
  {
    internal static List<GameObject> Live=new List<GameObject>();
    internal List<Component> components=new List<Component>();
    public Transform transform;
    public bool isStatic;
    public string tag="Untagged";

    public GameObject(string name) : this(name,true)
    {
    }

    /// <summary>
    /// An asset object such as a loaded prefab is not in the scene until it is instantiated.
    /// </summary>
    internal GameObject(string name,bool inScene)
    {
      this.name=name;
      transform=AddComponent<Transform>();
      if (inScene) Live.Add(this);
    }

    public static GameObject Find(string name)
    {
      return Live.Find(g => g.name==name);
    }

    public T AddComponent<T>() where T : Component, new()
    {
      T c=new T();
      c.gameObject=this;
      components.Add(c);
      return c;
    }

    public T GetComponent<T>() where T : Component
    {
      return components.Find(c => c is T) as T;
    }
  }

  public class Component : Object
  {
    public GameObject gameObject;

    public Transform transform
    {
      get { return gameObject.transform; }
    }

    internal Component Copy()
    {
      return (Component)MemberwiseClone();
    }
  }

  public class Transform : Component
  {
    public Vector3 position;
    public Quaternion rotation=Quaternion.identity;
    public Transform parent;
  }

  public class Behaviour : Component
  {
  }

  public class MonoBehaviour : Behaviour
  {
    internal bool started;
  }

  /// <summary>
  /// A pinhole camera with a vertical field of view of 60 degrees that looks along its local z.
  /// </summary>
  public class Camera : Behaviour
  {
    public static Camera main
    {
      get
      {
        GameObject g=GameObject.Live.Find(o => o.tag=="MainCamera" && o.GetComponent<Camera>()!=null);
        return g==null ? null : g.GetComponent<Camera>();
      }
    }

    /// <summary>
    /// Screen pixels from the bottom left, and z the depth in front of the camera.
    /// </summary>
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
      Vector3 p=transform.rotation.InverseRotate(position-transform.position);
      float f=Screen.height*0.5f/(float)System.Math.Tan(System.Math.PI/6);
      return new Vector3(Screen.width*0.5f+p.x*f/p.z,Screen.height*0.5f+p.y*f/p.z,p.z);
    }
  }
}
