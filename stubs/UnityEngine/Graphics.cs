// Stand-in for the Unity engine: textures, meshes, renderers, colliders and the immediate-mode GUI.
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
  public enum TextureWrapMode
  {
    Repeat
  }

  public class Texture : Object
  {
    public int width;
    public int height;
  }

  /// <summary>
  /// Pixels are kept row by row with (0,0) at the bottom left.
  /// </summary>
  public class Texture2D : Texture
  {
    Color[] pixels;
    public TextureWrapMode wrapMode;

    public Texture2D(int width,int height)
    {
      this.width=width;
      this.height=height;
      pixels=new Color[width*height];
    }

    public Color GetPixel(int x,int y)
    {
      return pixels[y*width+x];
    }

    public void SetPixel(int x,int y,Color color)
    {
      pixels[y*width+x]=color;
    }

    /// <summary>
    /// Uploads the pixels to the graphics card, which this stand-in has not.
    /// </summary>
    public void Apply()
    {
    }

    /// <summary>
    /// Replaces size and pixels with those of a PNG file's bytes.
    /// </summary>
    public bool LoadImage(byte[] data)
    {
      Png png=Png.Open(data);
      width=png.Width;
      height=png.Height;
      pixels=new Color[width*height];
      for (int y=0;y<height;y++)
      for (int x=0;x<width;x++)
      {
        Pixel p=png.GetPixel(x,height-1-y);
        pixels[y*width+x]=new Color(p.R/255f,p.G/255f,p.B/255f,p.A/255f);
      }
      return true;
    }

    public byte[] EncodeToPNG()
    {
      PngBuilder builder=PngBuilder.Create(width,height,true);
      for (int y=0;y<height;y++)
      for (int x=0;x<width;x++)
      {
        Color c=pixels[y*width+x];
        builder.SetPixel(new Pixel(ToByte(c.r),ToByte(c.g),ToByte(c.b),ToByte(c.a),false),x,height-1-y);
      }
      MemoryStream stream=new MemoryStream();
      builder.Save(stream);
      return stream.ToArray();
    }

    static byte ToByte(float f)
    {
      return (byte)System.Math.Round(System.Math.Clamp(f,0f,1f)*255);
    }
  }

  public class Mesh : Object
  {
    public Vector3[] vertices=new Vector3[0];
    public Vector2[] uv=new Vector2[0];
    public int[] triangles=new int[0];

    public void Clear()
    {
      vertices=new Vector3[0];
      uv=new Vector2[0];
      triangles=new int[0];
    }
  }

  public class MeshFilter : Component
  {
    public Mesh mesh;
  }

  public class MeshRenderer : Component
  {
    public Material material;
  }

  public class MeshCollider : Component
  {
    public Mesh sharedMesh;
  }

  /// <summary>
  /// What one GUI call drew: text, or a texture with the part of it shown.
  /// </summary>
  public class GUIDrawing
  {
    public Rect position;
    public Color color;
    public string text;
    public Texture image;
    public Rect texCoords;

    public override string ToString()
    {
      if (image==null) return "Label "+position+" "+color+" \""+text+"\"";
      return "Texture \""+image.name+"\" "+position+" "+color+" texCoords "+texCoords;
    }
  }

  /// <summary>
  /// Records what the last OnGUI pass drew, so that the host can show the screen as text.
  /// </summary>
  public static class GUI
  {
    public static Color color=Color.white;
    public static List<GUIDrawing> Drawn=new List<GUIDrawing>();

    public static void Label(Rect position,string text)
    {
      Drawn.Add(new GUIDrawing { position=position, color=color, text=text });
    }

    public static void DrawTextureWithTexCoords(Rect position,Texture image,Rect texCoords)
    {
      Drawn.Add(new GUIDrawing { position=position, color=color, image=image, texCoords=texCoords });
    }
  }
}
