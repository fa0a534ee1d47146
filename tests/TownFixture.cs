using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization=true)]

/// <summary>
/// Builds the scene as the example does, in a temporary folder whose Assets the scripts read and
/// write, and captures what they log.
/// </summary>
sealed class TownFixture : IDisposable
{
  public const string Road="roadpoint;1;0.5;0;0;0.5;0;1";
  public readonly StringWriter Log=new StringWriter();
  public readonly StringWriter Errors=new StringWriter();
  public readonly GameObject World;
  public readonly WorldGenerator Generator;
  public readonly RoadManager Roads;
  public readonly GameObject Camera;
  public readonly Texture2D Template=new Texture2D(128,128);
  readonly string Root=Path.Combine(Path.GetTempPath(),"town-"+Guid.NewGuid().ToString("N"));
  readonly string Previous=Directory.GetCurrentDirectory();
  readonly TextWriter Out=Console.Out;
  readonly TextWriter Err=Console.Error;
  readonly CultureInfo Culture=CultureInfo.CurrentCulture;

  public TownFixture(bool player=true,bool traffic=true)
  {
    foreach (string folder in new[] { "Cells","Prefabs","Maps" })
    {
      Directory.CreateDirectory(Path.Combine(Root,"Assets","Resources",folder));
    }
    Directory.SetCurrentDirectory(Root);
    Console.SetOut(Log);
    Console.SetError(Errors);
    EngineLoop.Reset();
    PlayerPrefs.DeleteAll();
    WorldGenerator.CellSource=new SourceObject[9100];

    World=new GameObject("_World");
    Generator=World.AddComponent<WorldGenerator>();
    if (traffic) World.AddComponent<TileGenerator>();
    Roads=new GameObject("_Roads").AddComponent<RoadManager>();
    new GameObject("_Scene");
    if (player) new GameObject("BuyHybrid");
    Camera=new GameObject("_MainCamera");
    Camera.tag="MainCamera";
    Camera.AddComponent<UnityEngine.Camera>();
    Camera.transform.rotation=Quaternion.Euler(90,0,0);
    Template.name="test";
    Generator.Templates.Add(Template);
  }

  /// <summary>
  /// A cell file line for a flat quad over the whole cell.
  /// </summary>
  public static string Quad(int material,float u=0,float v=0)
  {
    return "poly;"+material+";0;0;0;0;0;1;1;0;1;1;0;0;"+u+";"+v+";0;1;1;1;1;0";
  }

  public void Cell(int id,params string[] lines)
  {
    File.WriteAllLines(Path.Combine(Root,"Assets/Resources/Cells/Cell"+id.ToString("0000")+".txt"),lines);
  }

  /// <summary>
  /// A blank quad for every tile id that the shipped town uses.
  /// </summary>
  public void ShippedCells()
  {
    string shipped=Path.Combine(AppContext.BaseDirectory,"../../../../Assets/Resources/Cells");
    foreach (string file in Directory.GetFiles(shipped))
    {
      File.Copy(file,Path.Combine(Root,"Assets/Resources/Cells",Path.GetFileName(file)));
    }
  }

  public void Prefab(string name)
  {
    File.WriteAllText(Path.Combine(Root,"Assets/Resources/Prefabs/"+name+".prefab"),"");
  }

  public void Paint(int r,int g,int b,int x0,int y0,int x1,int y1)
  {
    for (int x=x0;x<=x1;x++)
    for (int y=y0;y<=y1;y++)
    {
      Template.SetPixel(x,y,new Color(r/255f,g/255f,b/255f));
    }
  }

  public string CachePath
  {
    get { return Path.Combine(Root,"Assets/Resources/Maps/test.txt"); }
  }

  /// <summary>
  /// Writes a 128 x 128 map cache in the SaveWorld layout. Cells not listed are empty.
  /// </summary>
  public void Cache(params (int x,int z,int grid,int cell,int rot)[] cells)
  {
    int[,,] v=new int[128,128,3];
    foreach (var c in cells)
    {
      v[c.x,c.z,0]=c.grid;
      v[c.x,c.z,1]=c.cell;
      v[c.x,c.z,2]=c.rot;
    }
    StringBuilder s=new StringBuilder("128\n128\n");
    for (int x=0;x<128;x++)
    for (int z=0;z<128;z++)
    {
      s.Append(v[x,z,0]+"\n"+v[x,z,1]+"\n"+v[x,z,2]+"\n");
    }
    File.WriteAllText(CachePath,s.ToString());
  }

  /// <summary>
  /// Puts the camera 100 units above a point given in cells, looking down.
  /// </summary>
  public void Look(float cellX,float cellZ)
  {
    Camera.transform.position=new Vector3(cellX*20,100,cellZ*20);
  }

  /// <summary>
  /// The first frame runs Start.
  /// </summary>
  public void Frames(int count,float deltaTime=0.016f)
  {
    for (int i=0;i<count;i++)
    {
      EngineLoop.RunFrame(deltaTime);
    }
  }

  public void Start(int loadWorldFromCache)
  {
    Generator.LoadWorldFromCache=loadWorldFromCache;
    Frames(1);
  }

  public void Dispose()
  {
    Console.SetOut(Out);
    Console.SetError(Err);
    Directory.SetCurrentDirectory(Previous);
    CultureInfo.CurrentCulture=Culture;
    Directory.Delete(Root,true);
  }
}
