// Stand-in for the Unity engine: vectors, rotations, colours, rectangles and Mathf.
namespace UnityEngine
{
  public struct Vector2
  {
    public float x;
    public float y;

    public Vector2(float x,float y)
    {
      this.x=x;
      this.y=y;
    }

    public float this[int index]
    {
      // Any index other than 0 gives y, and there is no setter, unlike Unity, whose indexer also
      // sets and throws for an index other than 0 or 1.
      get { return index==0 ? x : y; }
    }

    public override string ToString()
    {
      return "("+x+", "+y+")";
    }
  }

  public struct Vector3
  {
    public float x;
    public float y;
    public float z;

    public static readonly Vector3 zero=new Vector3(0,0,0);

    public Vector3(float x,float y,float z)
    {
      this.x=x;
      this.y=y;
      this.z=z;
    }

    public static Vector3 operator+(Vector3 a,Vector3 b)
    {
      return new Vector3(a.x+b.x,a.y+b.y,a.z+b.z);
    }

    public static Vector3 operator-(Vector3 a,Vector3 b)
    {
      return new Vector3(a.x-b.x,a.y-b.y,a.z-b.z);
    }

    public static Vector3 operator*(float f,Vector3 a)
    {
      return new Vector3(f*a.x,f*a.y,f*a.z);
    }

    public static Vector3 operator*(Vector3 a,float f)
    {
      return f*a;
    }

    public override string ToString()
    {
      return "("+x+", "+y+", "+z+")";
    }
  }

  /// <summary>
  /// A unit quaternion. Euler angles are applied about z, then x, then y.
  /// </summary>
  public struct Quaternion
  {
    public float x;
    public float y;
    public float z;
    public float w;

    /// <summary>
    /// identity and the four-float constructor are not public in this stub, unlike Unity, where
    /// scripts can use both.
    /// </summary>
    internal static readonly Quaternion identity=new Quaternion(0,0,0,1);

    Quaternion(float x,float y,float z,float w)
    {
      this.x=x;
      this.y=y;
      this.z=z;
      this.w=w;
    }

    public static Quaternion Euler(float x,float y,float z)
    {
      float d=Mathf.PI/360f;
      Quaternion qx=new Quaternion((float)System.Math.Sin(x*d),0,0,(float)System.Math.Cos(x*d));
      Quaternion qy=new Quaternion(0,(float)System.Math.Sin(y*d),0,(float)System.Math.Cos(y*d));
      Quaternion qz=new Quaternion(0,0,(float)System.Math.Sin(z*d),(float)System.Math.Cos(z*d));
      return Multiply(Multiply(qy,qx),qz);
    }

    static Quaternion Multiply(Quaternion a,Quaternion b)
    {
      return new Quaternion(
        a.w*b.x+a.x*b.w+a.y*b.z-a.z*b.y,
        a.w*b.y-a.x*b.z+a.y*b.w+a.z*b.x,
        a.w*b.z+a.x*b.y-a.y*b.x+a.z*b.w,
        a.w*b.w-a.x*b.x-a.y*b.y-a.z*b.z);
    }

    /// <summary>
    /// Turns v by the inverse of this rotation, from world axes into the rotated object's axes.
    /// </summary>
    internal Vector3 InverseRotate(Vector3 v)
    {
      Quaternion r=Multiply(Multiply(new Quaternion(-x,-y,-z,w),new Quaternion(v.x,v.y,v.z,0)),this);
      return new Vector3(r.x,r.y,r.z);
    }
  }

  public struct Color
  {
    public float r;
    public float g;
    public float b;
    public float a;

    public static readonly Color clear=new Color(0,0,0,0);
    public static readonly Color black=new Color(0,0,0);
    public static readonly Color white=new Color(1,1,1);
    public static readonly Color gray=new Color(0.5f,0.5f,0.5f);
    public static readonly Color red=new Color(1,0,0);
    public static readonly Color green=new Color(0,1,0);
    public static readonly Color blue=new Color(0,0,1);
    /// <summary>
    /// yellow is (1,1,0) here, unlike Unity, whose Color.yellow is (1, 0.92, 0.016, 1).
    /// </summary>
    public static readonly Color yellow=new Color(1,1,0);
    public static readonly Color cyan=new Color(0,1,1);

    public Color(float r,float g,float b) : this(r,g,b,1)
    {
    }

    public Color(float r,float g,float b,float a)
    {
      this.r=r;
      this.g=g;
      this.b=b;
      this.a=a;
    }

    public override string ToString()
    {
      return "RGBA("+r.ToString("0.000")+", "+g.ToString("0.000")+", "+b.ToString("0.000")+", "+a.ToString("0.000")+")";
    }
  }

  public struct Rect
  {
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x,float y,float width,float height)
    {
      this.x=x;
      this.y=y;
      this.width=width;
      this.height=height;
    }

    public override string ToString()
    {
      return "(x:"+x.ToString("0.##")+", y:"+y.ToString("0.##")+", width:"+width.ToString("0.##")+", height:"+height.ToString("0.##")+")";
    }
  }

  public static class Mathf
  {
    public const float PI=(float)System.Math.PI;

    public static float Abs(float f)
    {
      return System.Math.Abs(f);
    }

    public static float Atan2(float y,float x)
    {
      return (float)System.Math.Atan2(y,x);
    }
  }
}
