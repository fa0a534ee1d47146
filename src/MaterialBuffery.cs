using System.Collections.Generic;


using UnityEngine;

/// <summary>
/// The mesh of one material within one cluster. Every vertex carries the cell it came from in
/// xlist and zlist, so a tile's triangles can be taken out again. The static arrays are the
/// material table, indexed by material index.
/// </summary>
public class MaterialBuffery
{
  public static int[] PolyCount=new int[117];
  /// <summary>
  /// 1 when a tile's quads of this material also go into the tile's collider.
  /// </summary>
  public static int[] MakeColliders=new int[117];
  /// <summary>
  /// 1 for the ground materials grass, dirt, sand and straw.
  /// </summary>
  public static int[] Ground=new int[117];
  public static Material[] Materials=new Material[117];

  public int MaterialIndex;
  /// <summary>
  /// 1 when the lists hold changes that Apply has not uploaded yet.
  /// </summary>
  public int Modified;
  public List<int> xlist=new List<int>();
  public List<int> zlist=new List<int>();
  public List<Vector3> meshverticeslist=new List<Vector3>();
  public List<Vector2> meshuvlist=new List<Vector2>();
  public GameObject gameObject;
  public MeshFilter meshFilter;
  /// <summary>
  /// World position of the middle of the buffer's vertices.
  /// </summary>
  public Vector3 Position;
  public Vector3 screenPoint;

  public MaterialBuffery(int index)
  {
    MaterialIndex=index;
  }

  /// <summary>
  /// Sets the material table's entry for this index.
  /// </summary>
  public MaterialBuffery(int index,int makeColliders,int ground,string materialPath) : this(index)
  {
    MakeColliders[index]=makeColliders;
    Ground[index]=ground;
    Materials[index]=Resources.Load(materialPath,typeof(Material)) as Material;
  }

  /// <summary>
  /// Called after a tile's quads were added. Creates the mesh object under parent when the buffer
  /// has none yet, and updates Position.
  /// </summary>
  public void Finalize(GameObject parent,Vector3 offset,int x,int z,int cx,int cz)
  {
    if (gameObject==null)
    {
      gameObject=new GameObject("Cluster_"+cx+"_"+cz+"_"+MaterialIndex);
      gameObject.transform.position=offset;
      gameObject.transform.parent=parent.transform;
      meshFilter=gameObject.AddComponent<MeshFilter>();
      meshFilter.mesh=new Mesh();
      MeshRenderer renderer=gameObject.AddComponent<MeshRenderer>();
      renderer.material=Materials[MaterialIndex];
    }

    if (meshverticeslist.Count>0)
    {
      Vector3 sum=Vector3.zero;
      for (int i=0;i<meshverticeslist.Count;i++)
      {
        sum=sum+meshverticeslist[i];
      }
      Position=offset+sum*(1f/meshverticeslist.Count);
    }
  }

  /// <summary>
  /// Uploads the lists into the mesh, one triangle for every three vertices in order.
  /// </summary>
  public void Apply()
  {
    int[] triangles=new int[meshverticeslist.Count];
    for (int i=0;i<triangles.Length;i++)
    {
      triangles[i]=i;
    }

    Mesh mesh=meshFilter.mesh;
    mesh.Clear();
    mesh.vertices=meshverticeslist.ToArray();
    mesh.uv=meshuvlist.ToArray();
    mesh.triangles=triangles;
    Modified=0;
  }

  /// <summary>
  /// Removes every vertex of cell (x,z) with its uv and cell tags. Returns the number of triangles
  /// removed.
  /// </summary>
  public int DeleteTrianglesInCell(int x,int z)
  {
    int n=0;
    for (int i=0;i<xlist.Count;i++)
    {
      if (xlist[i]==x && zlist[i]==z) continue;
      xlist[n]=xlist[i];
      zlist[n]=zlist[i];
      meshverticeslist[n]=meshverticeslist[i];
      meshuvlist[n]=meshuvlist[i];
      n++;
    }

    int removed=xlist.Count-n;
    xlist.RemoveRange(n,removed);
    zlist.RemoveRange(n,removed);
    meshverticeslist.RemoveRange(n,removed);
    meshuvlist.RemoveRange(n,removed);
    if (removed>0) Modified=1;
    return removed/3;
  }
}
