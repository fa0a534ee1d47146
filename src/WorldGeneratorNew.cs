/*
 * Builds a tile world from a colour-coded template texture and streams its geometry around the
 * camera. CreateRandomWorld turns pixels into grid type values, then several passes pick a cell
 * number (Cells) and a quarter-turn rotation (Rot) for each cell from its neighbours. SaveWorld
 * and LoadWorld keep those arrays as text, and CreateMap paints a one-pixel-per-cell map. Start
 * chooses between generating and loading, caches every cell file in use, hands road segments to
 * RoadManager and finally sets Loaded. Each frame UpdateScene queues nearby cells for ProcessTile,
 * which fills per-cluster material buffers; it unloads distant cells through DeleteTile and
 * applies changed buffers one at a time.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;


/// <summary>
/// Start builds the world once and Update streams it. Every grid array is indexed [x,z] in cell
/// units, and each cell is CellSize world units across.
/// </summary>
public class WorldGenerator : MonoBehaviour
{
 /// <summary>
 /// Grid size in cells. CreateRandomWorld uses these defaults, while LoadWorld replaces them with
 /// the sizes stored in the map file. Every per-cell array below is 130 wide, so neither size may
 /// exceed 130.
 /// </summary>
 private int SizeX=128;
 private int SizeY=128;
 /// <summary>
 /// Cells per cluster side. Tile geometry is merged per cluster, so with 5 a cluster covers 5×5
 /// cells, which is 100×100 world units at CellSize 20; cell (12,7) falls in cluster (2,1).
 /// </summary>
 private int ClusterSize=5;
 /// <summary>
 /// The camera's current cell, recomputed by each UpdateScene and read by OnGUI for the debug line
 /// and the map markers.
 /// </summary>
 private int CellX;
 private int CellZ;
 /// <summary>
 /// Frame-time log. GraphValues[i].x holds a slow frame's duration in milliseconds, and
 /// GraphString[i] collects one character per UpdateScene event for that slot.
 /// </summary>
 public Vector3[] GraphValues = new Vector3[81];
 public string[] GraphString = new string[81]; 
 /// <summary>
 /// 0 generates from the template, then saves and maps it; 2 neither generates nor loads, leaving
 /// the arrays as they are; any other value loads the saved map. See Start.
 /// </summary>
 public int LoadWorldFromCache=1;
 /// <summary>
 /// Gates prefab placement for material-72 marker polys in ProcessTile.
 /// </summary>
 public int CreateObjects=1;
 public int CreateGrass=1;
 public int CreateTrees=1;
 /// <summary>
 /// 1 shows the two debug labels in OnGUI and hides the minimap.
 /// </summary>
 public int DebugMode=0; 
 public int GraphValueCount=0;
 public int GenerationMode=0;
 /// <summary>
 /// Set to 1 only at the end of Start. UpdateScene does nothing until then, because it needs
 /// MainCamera, the clusters and the cell cache that Start prepares.
 /// </summary>
 private int Loaded=0;
 /// <summary>
 /// Read from PlayerPrefs; the value 3 shrinks the minimap in OnGUI.
 /// </summary>
 private int SteeringControl=0;
 /// <summary>
 /// The M key toggles this in UpdateScene. While it is true, OnGUI draws the full map and nothing
 /// else.
 /// </summary>
 private bool ShowMap=false;
 /// <summary>
 /// Static cache of parsed cell files, indexed by cell number, so every cell number in use must be
 /// below 9100. LoadCellSourceByIndex fills an entry once, and every tile with that number reuses
 /// it, across instances of this component.
 /// </summary>
 public static SourceObject[] CellSource = new SourceObject[9100];
 /// <summary>
 /// World-space road segments appended by ProcessRoad. Because it is static it outlives this
 /// component, which is why Start clears it first.
 /// </summary>
 public static List <RoadPoint> WorldTracks = new List <RoadPoint>();
 public static string LastCellType = string.Empty;
 /// <summary>
 /// Cell number per cell. It names the Cells/CellNNNN resource that LoadCellSourceByIndex parses; 0
 /// means an empty cell.
 /// </summary>
 public int[,] Cells=new int[130,130];
 /// <summary>
 /// Quarter-turn rotation per cell, 0..3. ProcessTile and ProcessRoad shift the corner order by
 /// this amount; any value outside 0..3 makes the streaming loop build nothing for that cell.
 /// </summary>
 public int[,] Rot=new int[130,130];
 /// <summary>
 /// Type values decoded from the template. CreateRandomWorld reallocates it with a margin, and
 /// LoadWorld fills it from the file.
 /// </summary>
 public int[,] grid=new int[130,130];
 /// <summary>
 /// 0 means the cell is neither queued nor loaded. UpdateScene sets 1 when it queues the cell, and
 /// DeleteTile resets it to 0 so the cell can be queued again.
 /// </summary>
 public int[,] Status=new int[130,130];
 /// <summary>
 /// Whole seconds since level load at the moment the tile was built; DeleteTile sets it back to 0.
 /// </summary>
 public int[,] Frame=new int[130,130];
 public int MaterialBufferIndex=0;
 /// <summary>
 /// The 3×3 neighbourhood string last built for the cell, kept only for the DebugMode label.
 /// </summary>
 public string[,] Text=new string[130,130];
 /// <summary>
 /// Per-cluster cell count and material buffers. 40×40 is enough for grids of up to 200 cells per
 /// side at ClusterSize 5; Start allocates only (Size+5)/5 clusters per side.
 /// </summary>
 public Cluster[,] Clusters=new Cluster[40,40];
 public int UpdateCount=0;
 public int UpdateDuration=0;
 /// <summary>
 /// Static list built by CreateMaterials, with one entry per material index added in index order.
 /// </summary>
 private static List <MaterialBuffery> MaterialBuffers = new List <MaterialBuffery>();
 /// <summary>
 /// Streaming radius in cells, read from PlayerPrefs with a default of 8. Cells load within a
 /// Manhattan distance of Range cells and unload beyond Range+1.
 /// </summary>
 private int Range=8;
 private int DoRenderTrees=1;
 private int DoRenderGrass=1;
 /// <summary>
 /// Scratch list for one ProcessTile call: each buffer the tile touched, finalized at the end of
 /// that call.
 /// </summary>
 private List <MaterialBuffery> BuffersToFinalize = new List <MaterialBuffery> ();
 /// <summary>
 /// Buffers whose mesh changed but has not yet been applied. A linear search keeps duplicates out,
 /// and UpdateScene drains the list one buffer per frame.
 /// </summary>
 private List <MaterialBuffery> BuffersToUpdate = new List <MaterialBuffery> ();
 private List <Region> RegionList = new List <Region> ();
 public int GX=4;
 public int GY=12;
 /// <summary>
 /// Drawn only when DebugMode is 0 and the full map is not shown.
 /// </summary>
 public bool ShowMiniMap=true;

/// <summary>
/// Parent object for tile geometry; Start looks it up by name.
/// </summary>
GameObject Scene;
/// <summary>
/// The camera whose position drives streaming; Start looks it up by name.
/// </summary>
GameObject MainCamera;


  /// <summary>
  /// World units per cell side. Cell (x,z) spans x*20 to x*20+20 on X and z*20 to z*20+20 on Z.
  /// </summary>
  float CellSize=20f;
  /// <summary>
  /// Counts Update calls. While it is below 3, UpdateScene builds up to 500 queued tiles per frame
  /// so the first view fills at once.
  /// </summary>
  int Frames=0;
  /// <summary>
  /// Scratch collider vertices and indices for one tile, cleared at the end of ProcessTile.
  /// </summary>
  public List <Vector3> vectorlist = new List<Vector3> ();
  public List <int> triangleslist = new List<int> ();
  /// <summary>
  /// Things UpdateScene can unload by distance: one marker per built tile, plus each placed prefab
  /// and collider, each tagged with its cell.
  /// </summary>
  public List<SceneObject> ObjectsList = new List<SceneObject> ();
  /// <summary>
  /// First-in, first-out queue of cells waiting to be built. UpdateScene fills it and builds from
  /// the front.
  /// </summary>
  public List<SceneObject> CellsToAdd = new List<SceneObject> ();



  /// <summary>
  /// Templates[0] is the colour map read by CreateRandomWorld. Its name also names the saved map
  /// file and the resource that LoadWorld reads.
  /// </summary>
  public List<Texture2D> Templates = new List <Texture2D> ();
  /// <summary>
  /// The one-pixel-per-cell map built by CreateMap and drawn by OnGUI.
  /// </summary>
  public Texture2D image;

  /// <summary>
  /// Turns Templates[0] into grid values, then fills Cells and Rot in four passes. The first pass
  /// marks edges and orients some types against value-1 neighbours, the second thins type-8 areas,
  /// the third picks a cell number per type from neighbour patterns, and the last replaces some
  /// value-1 tiles. Order matters: each pass reads what the earlier ones wrote. Within a pass cells
  /// are visited x-major, so cells at smaller x, and at smaller y in the same column, already hold
  /// their values for that pass when read.
  /// </summary>
  private void CreateRandomWorld()
  {
    // Reallocated with the same two-cell margin as the 130-sized Cells and Rot arrays.
    grid=new int[SizeX+2,SizeY+2];
    // Defaults for every cell: grid 0, cell number 2000 and rotation 0. Any cell that no later
    // rule writes keeps them.
    for (int x=0;x<SizeX;x++)
    for (int y=0;y<SizeY;y++)
    {
      grid[x,y]=0;
      Cells[x,y]=2000;
      Rot[x,y]=0;
    }
  
    Debug.LogError("Template size "+Templates[0].width+" "+Templates[0].height+" "+SizeX+" "+SizeY);
    if (Templates[0] != null)
    {
      // Each template pixel sets the grid cell with the same coordinates. Unity's GetPixel counts
      // h from the bottom row, so the bottom-left pixel becomes cell (0,0). The texture must be
      // readable and no larger than the 130-wide grid arrays.
      for (int w=0;w<Templates[0].width;w++)
      for (int h=0;h<Templates[0].height;h++)
      {
       Color c= Templates[0].GetPixel(w, h);
       // Channels are scaled to 0..255 and truncated, so a colour matches only when each channel
       // is stored exactly; a channel read as 0.999 becomes 254.
       int cr=(int)(c.r*255);
       int cg=(int)(c.g*255);
       int cb=(int)(c.b*255);
       // Packs the three channels into one integer as r*65536 + g*256 + b; for example r=1, g=2,
       // b=3 gives 66051. Each test below compares against such a packed colour.
       int W= 65536*cr+256*cg+cb;
       if (w==0&&h==0) Debug.LogError("Color of pixel is "+c.ToString()+" "+cg+" W="+W);

       // An exact match sets the type value. A colour that matches none leaves the cell at 0,
       // which the main pass handles as the grass type. The tests are separate ifs, but the
       // constants differ, so at most one can match.
       if (W==12829635)  grid[w,h]=1; 
       if (W==16744448)  grid[w,h]=130; 
       if (W==15539236)  grid[w,h]=60; 
       if (W==65280)  grid[w,h]=8; 
       if (W==15721648)  grid[w,h]=14; 
       if (W==255)  grid[w,h]=140; 
       if (W==16020859)  grid[w,h]=149; 
       if (W==10701220)  grid[w,h]=80;
       if (W==16756425)  grid[w,h]=85;
       if (W==41704)  grid[w,h]=87;
       if (W==8355711)  grid[w,h]=90;
       if (W==2273612)  grid[w,h]=92; 
       if (W==10983640)  grid[w,h]=110; 
       if (W==6323736)  grid[w,h]=150;
       if (W==14416389)  grid[w,h]=152; 
       if (W==6378140)  grid[w,h]=153;
       if (W==6583931)  grid[w,h]=160;
       if (W==15389314)  grid[w,h]=170; 
       if (W==4138779)  grid[w,h]=171; 
       if (W==735000)  grid[w,h]=172; 
       if (W==0)  grid[w,h]=179; 
      }
    }    
    
 
    // Width of the random variant range for the three-cell strips: each strip cell adds 0, 1 or 2
    // to its base number.
    int cw=3;
    // The first pass skips the outermost ring, so every 4-neighbour read stays inside the arrays.
    for (int x=1; x<SizeX-1;x++)
    for (int y=1; y<SizeY-1;y++)
    {
      // Reseeding from the position makes this pass's random variants depend only on (x,y). For
      // example, cell (2,5) always seeds 251, so regenerating the same template repeats the same
      // choices here.
      UnityEngine.Random.seed=x*123+y;
      // Splits a value-130 area into an edge ring and an interior: a cell with any 4-neighbour
      // outside 130/131 becomes 131. Counting 131 as part of the area keeps converted cells from
      // spreading the change inward. A 3×3 block of 130 in open ground ends as eight 131 cells
      // around one 130.
      if (grid[x,y]==130) // pavement
      {
        if ((grid[x-1,y]!=130 && grid[x-1,y]!=131)
         || (grid[x+1,y]!=130 && grid[x+1,y]!=131)
         || (grid[x,y-1]!=130 && grid[x,y-1]!=131)
         || (grid[x,y+1]!=130 && grid[x,y+1]!=131))
        {
          grid[x,y]=131;
        }
      }
      // A type-60 cell whose x-1 neighbour is value 1 starts a three-cell strip running toward +x.
      // The strip gets cell numbers 1530, 1540 and 1550, each plus a random 0..2, all rotated 3
      // and all marked 60. Writing at x+2 stays in bounds because x stops at SizeX-2 and the
      // arrays have a two-cell margin.
      if (grid[x,y]==60)
      if (grid[x-1,y]==1)
      {
        Cells[x,y]=1530+UnityEngine.Random.Range(0,cw);
        Cells[x+1,y]=1540+UnityEngine.Random.Range(0,cw);
        Cells[x+2,y]=1550+UnityEngine.Random.Range(0,cw);
        Rot[x,y]=3;
        Rot[x+1,y]=3;
        Rot[x+2,y]=3;
        grid[x,y]=60;
        grid[x+1,y]=60;
        grid[x+2,y]=60;
      }
      // Mirror case: value 1 at x+1 gives a strip toward -x, rotated 1. The x>1 test keeps x-2 at
      // 0 or above.
      if (grid[x,y]==60)
      if (grid[x+1,y]==1)
      if (x>1)
      {
        Cells[x,y]=1530+UnityEngine.Random.Range(0,cw);
        Cells[x-1,y]=1540+UnityEngine.Random.Range(0,cw);
        Cells[x-2,y]=1550+UnityEngine.Random.Range(0,cw);
        Rot[x,y]=1;
        Rot[x-1,y]=1;
        Rot[x-2,y]=1;
        grid[x,y]=60;
        grid[x-1,y]=60;
        grid[x-2,y]=60;
      }
      // Value 1 at y-1 gives a strip toward +y with rotation 0.
      if (grid[x,y]==60)
      if (grid[x,y-1]==1)
      {
        Cells[x,y]=1530+UnityEngine.Random.Range(0,cw);
        Cells[x,y+1]=1540+UnityEngine.Random.Range(0,cw);
        Cells[x,y+2]=1550+UnityEngine.Random.Range(0,cw);
        Rot[x,y]=0;
        Rot[x,y+1]=0;
        Rot[x,y+2]=0;
        grid[x,y]=60;
        grid[x,y+1]=60;
        grid[x,y+2]=60;
      }
      // Value 1 at y+1 gives a strip toward -y with rotation 2; the y>1 test guards y-2.
      if (grid[x,y]==60)
      if (grid[x,y+1]==1)
      if (y>1)
      {
        Cells[x,y]=1530+UnityEngine.Random.Range(0,cw);
        Cells[x,y-1]=1540+UnityEngine.Random.Range(0,cw);
        Cells[x,y-2]=1550+UnityEngine.Random.Range(0,cw);
        Rot[x,y]=2;
        Rot[x,y-1]=2;
        Rot[x,y-2]=2;
        grid[x,y]=60;
        grid[x,y-1]=60;
        grid[x,y-2]=60;
      }


      // When two adjacent sides touch value 1, these corner cases run after the straight ones and
      // overwrite them. The cell becomes 1570, and the two cells beyond it become 1560, now marked
      // 61 so that later visits in this pass no longer treat them as 60. Here the sides are x-1
      // and y+1, so the 1560 cells lie toward -y.
      if (grid[x,y]==60)
      if (grid[x-1,y]==1)
      if (grid[x,y+1]==1)
      if (y>1)
      {
        Cells[x,y]=1570;
        Rot[x,y]=2;
        Cells[x,y-1]=1560;
        grid[x,y-1]=61;
        Rot[x,y-1]=3;
        Cells[x,y-2]=1560;
        grid[x,y-2]=61;
        Rot[x,y-2]=3;
      }
      // Sides x-1 and y-1: the corner becomes 1570 rotated 3, with the two 1560 cells toward +y.
      if (grid[x,y]==60)
      if (grid[x-1,y]==1)
      if (grid[x,y-1]==1)
      {
        Cells[x,y]=1570;
        Rot[x,y]=3;
        Cells[x,y+1]=1560;
        grid[x,y+1]=61;
        Rot[x,y+1]=3;
        Cells[x,y+2]=1560;
        grid[x,y+2]=61;
        Rot[x,y+2]=3;
      }
      // Sides x+1 and y-1: besides the two 1560 cells toward +y, the two cells toward -x become
      // 1530, marked 61 and rotated 0.
      if (grid[x,y]==60)
      if (grid[x+1,y]==1)
      if (grid[x,y-1]==1)
      if (x>1)
      {
        Cells[x,y]=1570;
        Rot[x,y]=0;
        Cells[x,y+1]=1560;
        grid[x,y+1]=61;
        Rot[x,y+1]=1;
        Cells[x,y+2]=1560;
        grid[x,y+2]=61;
        Rot[x,y+2]=1;
        Cells[x-1,y]=1530;
        grid[x-1,y]=61;
        Rot[x-1,y]=0;
        Cells[x-2,y]=1530;
        grid[x-2,y]=61;
        Rot[x-2,y]=0;
      }
      // Sides x+1 and y+1 rewrite a 3×3 block. Cells (x,y-1) and (x,y-2) become 1530, the same two
      // rows at x-1 become 1540 and at x-2 become 1550, and (x-1,y) and (x-2,y) become 1560, all
      // marked 61. The cells at x-1 and x-2 were already visited, so this pass leaves these values
      // in place.
      if (grid[x,y]==60)
      if (grid[x+1,y]==1)
      if (grid[x,y+1]==1)
      if (x>1)
      if (y>1)
      {
        Cells[x,y]=1570;
        Rot[x,y]=1;
        Cells[x,y-1]=1530;
        grid[x,y-1]=61;
        Rot[x,y-1]=1;
        Cells[x,y-2]=1530;
        grid[x,y-2]=61;
        Rot[x,y-2]=1;
        Cells[x-1,y-1]=1540;
        grid[x-1,y-1]=61;
        Rot[x-1,y-1]=1;
        Cells[x-1,y-2]=1540;
        grid[x-1,y-2]=61;
        Rot[x-1,y-2]=1;
        Cells[x-2,y-1]=1550;
        grid[x-2,y-1]=61;
        Rot[x-2,y-1]=1;
        Cells[x-2,y-2]=1550;
        grid[x-2,y-2]=61;
        Rot[x-2,y-2]=1;
        
        Cells[x-1,y]=1560;
        grid[x-1,y]=61;
        Rot[x-1,y]=2;
        Cells[x-2,y]=1560;
        grid[x-2,y]=61;
        Rot[x-2,y]=2;
      }

      // Types 140, 149, 110 and 150 only get a rotation here, facing a value-1 neighbour: x-1
      // gives 3, x+1 gives 1, y-1 gives 0 and y+1 gives 2. With several such neighbours the later
      // test wins, so y+1 takes priority over y-1, then x+1, then x-1. Their cell numbers are
      // chosen in the main pass.
      if (grid[x,y]==140)
      if (grid[x-1,y]==1)
      {
        grid[x,y]=140;
        Rot[x,y]=3;
      }
      if (grid[x,y]==140)
      if (grid[x+1,y]==1)
      {
        grid[x,y]=140;
        Rot[x,y]=1;
      }
      if (grid[x,y]==140)
      if (grid[x,y-1]==1)
      {
        grid[x,y]=140;
        Rot[x,y]=0;
      }
      if (grid[x,y]==140)
      if (grid[x,y+1]==1)
      {
        grid[x,y]=140;
        Rot[x,y]=2;
      }

      if (grid[x,y]==149)
      if (grid[x-1,y]==1)
      {
        grid[x,y]=149;
        Rot[x,y]=3;
      }
      if (grid[x,y]==149)
      if (grid[x+1,y]==1)
      {
        grid[x,y]=149;
        Rot[x,y]=1;
      }
      if (grid[x,y]==149)
      if (grid[x,y-1]==1)
      {
        grid[x,y]=149;
        Rot[x,y]=0;
      }
      if (grid[x,y]==149)
      if (grid[x,y+1]==1)
      {
        grid[x,y]=149;
        Rot[x,y]=2;
      }

      if (grid[x,y]==110)
      if (grid[x-1,y]==1)
      {
        grid[x,y]=110;
        Rot[x,y]=3;
      }
      if (grid[x,y]==110)
      if (grid[x+1,y]==1)
      {
        grid[x,y]=110;
        Rot[x,y]=1;
      }
      if (grid[x,y]==110)
      if (grid[x,y-1]==1)
      {
        grid[x,y]=110;
        Rot[x,y]=0;
      }
      if (grid[x,y]==110)
      if (grid[x,y+1]==1)
      {
        grid[x,y]=110;
        Rot[x,y]=2;
      }

      if (grid[x,y]==150)
      if (grid[x-1,y]==1)
      {
        grid[x,y]=150;
        Rot[x,y]=3;
      }
      if (grid[x,y]==150)
      if (grid[x+1,y]==1)
      {
        grid[x,y]=150;
        Rot[x,y]=1;
      }
      if (grid[x,y]==150)
      if (grid[x,y-1]==1)
      {
        grid[x,y]=150;
        Rot[x,y]=0;
      }
      if (grid[x,y]==150)
      if (grid[x,y+1]==1)
      {
        grid[x,y]=150;
        Rot[x,y]=2;
      }
    }


    // Thinning pass: a type-8 cell whose two x-neighbours, or whose two y-neighbours, are both not
    // 8 becomes 7. Conversions happen in scan order, so a new 7 counts as not-8 for cells visited
    // after it. A one-cell-wide row of 8s therefore turns entirely to 7, while a strip two cells
    // wide stays 8.
    for (int x=1; x<SizeX-1;x++)
    for (int y=1; y<SizeY-1;y++)
    {
      if (grid[x-1,y]!=8)
      if (grid[x,y]==8)
      if (grid[x+1,y]!=8)
      {
        grid[x,y]=7;
      }
      if (grid[x,y-1]!=8)
      if (grid[x,y]==8)
      if (grid[x,y+1]!=8)
      {
        grid[x,y]=7;
      }
    }
    
    // Main pass over the whole grid: each type value picks its cell number and rotation. Types
    // that read neighbours either check bounds here or, like 131, are created only by the first
    // pass inside the border ring.
    for (int x=0; x<SizeX;x++)
    for (int y=0; y<SizeY;y++)
    {
      // Picks the value-1 tile from which of its four neighbours are also value 1, and all 16
      // combinations are covered. Four neighbours give 8017; two opposite ones give 8010, rotated
      // 0 along x and 1 along y; two adjacent ones give 8014; three give 8016 or 8015; one gives
      // 8013. The final else is reached only with no value-1 neighbour at all. The rotation turns
      // the shared piece to fit, so neighbours at x+1 and y+1 give 8014 rotated 3.
      if (grid[x,y]==1)
      if (x>0)
      if (y>0)
      if (x<SizeX-1)
      if (y<SizeY-1)
      {
        int rot=0;
        if (grid[x-1,y]==1 && grid[x+1,y]==1 && grid[x,y-1]==1 && grid[x,y+1]==1)
        {
          Cells[x,y]=8017;
          rot=0;
        }
        else
        if (grid[x-1,y]==1 && grid[x+1,y]==1 && grid[x,y-1]!=1 && grid[x,y+1]!=1)
        {
          Cells[x,y]=8010;
          rot=0;
        }
        else
        if (grid[x-1,y]!=1 && grid[x+1,y]!=1 && grid[x,y-1]==1 && grid[x,y+1]==1)
        {
          Cells[x,y]=8010;
          rot=1;
        }
        else
        
        if (grid[x-1,y]==1 && grid[x+1,y]!=1 && grid[x,y-1]==1 && grid[x,y+1]!=1)
        {
          Cells[x,y]=8014;
          rot=1;
        }
        else
        
        if (grid[x-1,y]!=1 && grid[x+1,y]==1 && grid[x,y-1]==1 && grid[x,y+1]!=1)
        {
          Cells[x,y]=8014;
          rot=2;
        }
        else

        if (grid[x-1,y]!=1 && grid[x+1,y]==1 && grid[x,y-1]!=1 && grid[x,y+1]==1)
        {
          Cells[x,y]=8014;
          rot=3;
        }
        else
        
        if (grid[x-1,y]==1 && grid[x+1,y]!=1 && grid[x,y-1]!=1 && grid[x,y+1]==1)
        {
          Cells[x,y]=8014;
          rot=0;
        }
        else
        if (grid[x-1,y]!=1 && grid[x+1,y]==1 && grid[x,y-1]==1 && grid[x,y+1]==1)
        {
          Cells[x,y]=8016;
          rot=2;
        }
        else
        
        if (grid[x-1,y]==1 && grid[x+1,y]!=1 && grid[x,y-1]==1 && grid[x,y+1]==1)
        {
          Cells[x,y]=8016;
          rot=0;
        }
        else
        if (grid[x-1,y]==1 && grid[x+1,y]==1 && grid[x,y-1]!=1 && grid[x,y+1]==1)
        {
          Cells[x,y]=8015;
          rot=3;
        }
        else
        
        if (grid[x-1,y]==1 && grid[x+1,y]==1 && grid[x,y-1]==1 && grid[x,y+1]!=1)
        {
          Cells[x,y]=8015;
          rot=1;
        }
        else
        
        if (grid[x-1,y]==1 && grid[x+1,y]!=1 && grid[x,y-1]!=1 && grid[x,y+1]!=1)
        {
          Cells[x,y]=8013;
          rot=2;
        }
        else
        
        if (grid[x-1,y]!=1 && grid[x+1,y]==1 && grid[x,y-1]!=1 && grid[x,y+1]!=1)
        {
          Cells[x,y]=8013;
          rot=0;
        }
        else

        if (grid[x-1,y]!=1 && grid[x+1,y]!=1 && grid[x,y-1]==1 && grid[x,y+1]!=1)
        {
          Cells[x,y]=8013;
          rot=3;
        }
        else
        
        if (grid[x-1,y]!=1 && grid[x+1,y]!=1 && grid[x,y-1]!=1 && grid[x,y+1]==1)
        {
          Cells[x,y]=8013;
          rot=1;
        }
        else
        
        {
          Cells[x,y]=8010;
          rot=3;
        }

       Rot[x,y]=rot;
      }
      // Types 2 and 3 take a random variant. Types 4, 5, 6 and 9 only get a rotation and no cell
      // number of their own in this pass.
      if (grid[x,y]==2)
      {
        Cells[x,y]=2003+UnityEngine.Random.Range(0,9);
        Rot[x,y]=0;
      }
      if (grid[x,y]==3) 
      {
        Cells[x,y]=2012+UnityEngine.Random.Range(0,2);
        Rot[x,y]=0;
      }
      // (x+y*3)%4 spreads rotations without drawing from the random stream: cell (2,1) gives 5%4 =
      // 1, and cell (3,1) gives 2.
      if (grid[x,y]==4)
      {
        Rot[x,y]=(x+y*3)%4;
      }
      if (grid[x,y]==5)
      {
        Rot[x,y]=0;
      }
      if (grid[x,y]==6)
      {
        Rot[x,y]=(x+y*3)%4;
      }
       if (grid[x,y]==14)
      {
        Cells[x,y]=8022+UnityEngine.Random.Range(0,2);
        Rot[x,y]=(x+y*3)%4;
      }
      // A random variant from 1516 to 1519, always rotated 2.
      if (grid[x,y]==80) // dachrinne
      {
        Cells[x,y]=1516+UnityEngine.Random.Range(0,4);
        Rot[x,y]=2;
      }
      // Type 85 defaults to 1525. With value 1 at x-1 it becomes 1526 and rewrites that neighbour
      // to 1524 with rotation 1 or 3. Because x runs in the outer loop, that neighbour was already
      // handled earlier in this pass, so the rewrite stays. It also sets the cell two steps back
      // to 1526 rotated 3, unless that cell already holds 1632; the x-2>0 test keeps this write
      // off column 0.
      if (grid[x,y]==85) // dachrinne
      {
        Cells[x,y]=1525;
        Rot[x,y]=1;
        if (x-1>=0)
        if (grid[x-1,y]==1)
        {
          Cells[x,y]=1526;// regenrinne
          Rot[x,y]=1;
          
          if (x-2>0)
          if (Cells[x-2,y]!=1632)
          {
            Cells[x-2,y]=1526;// abfluss
            Rot[x-2,y]=3;
          }

          Cells[x-1,y]=1524; // schraege
          // Range(0,2) returns 0 or 1, so the rotation is 1 or 3.
          Rot[x-1,y]=1+UnityEngine.Random.Range(0,2)*2; // &1
        }
      }
      // Type 87 becomes 1630, or 1633 when y is divisible by 3, rotated 1 or 3. Its y-1 neighbour
      // was visited just before in the same column. That neighbour is overwritten with 1631 if it
      // is value 1, or with 1632 if it is type 85; 1632 is the value the type-85 rule above leaves
      // alone.
      if (grid[x,y]==87) // dachrinne
      {
        Cells[x,y]=1630;
        if ((y%3)==0) Cells[x,y]=1633;
        Rot[x,y]=1+UnityEngine.Random.Range(0,2)*2; // &1
        if (y-1>=0)
        if (grid[x,y-1]==1)
        {
          Cells[x,y-1]=1631;
        }
        if (y-1>=0)
        if (grid[x,y-1]==85)
        {
          Cells[x,y-1]=1632; // regenrinne
        }
      }
      // Grass cells take one of six variants, 1730 to 1735, with a position-based rotation. Type 0
      // is also the fallback for template colours that matched nothing.
      if (grid[x,y]==0) // grass
      {
        Cells[x,y]=1730+UnityEngine.Random.Range(0,6);
        Rot[x,y]=(x+y*3)%4;
      }
      // Type 8 builds a nine-character pattern from its 3×3 block: rows y-1, y and y+1 in turn,
      // each read at x-1, x and x+1. Each character is x for a type-8 cell and . otherwise, so the
      // fifth character, the centre, is always x. For example "...xxxxxx" means row y-1 holds no
      // type 8 while rows y and y+1 are full. The first matching string wins; an unlisted pattern
      // gives 8031 and keeps rotation 0 from the defaults.
      if (grid[x,y]==8)
      if (x>0)
      if (y>0)
      if (x<SizeX-1)
      if (y<SizeY-1)
      {
        string s="";
        for (int dy=-1; dy<=1; dy++)
        for (int dx=-1; dx<=1; dx++)
        {
          if (grid[x+dx,y+dy]==8)
          {
            s=s+"x";
          }
          else s=s+".";
        }
        if (s=="xxxxxxxxx") 
        {
          Cells[x,y]=8036;
          Rot[x,y]=0;
        }
        else
        if (s=="....x....") 
        {
          Cells[x,y]=8030;
          Rot[x,y]=0;
        }
        else
        if (s==".xx.xx.xx") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=2;
        }
        else 
        if (s=="...xxxxxx") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=3;
        }
        else
        if (s=="xx.xx.xx.") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=0;
        }
        else
        if (s=="xxxxxx...") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=1;
        }
        else
        if (s=="xxxxx.xx.") 
        {
          Cells[x,y]=8034;
          Rot[x,y]=0;
        }
        else
        if (s=="xxxxxx..x") 
        {
          Cells[x,y]=8034;
          Rot[x,y]=1;
        }
        else
        if (s==".xx.xxxxx") 
        {
          Cells[x,y]=8034;
          Rot[x,y]=2;
        }
        else
        if (s=="x..xxxxxx") 
        {
          Cells[x,y]=8034;
          Rot[x,y]=3;
        }
        else
        if (s=="....xx.xx") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=3;
        }
        else
        if (s=="...xx.xx.") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=0;
        }
        else
        if (s=="xx.xx....") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=1;
        }
        else
        if (s==".xx.xx...") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=2;
        }
        else
        if (s==".xx.xx..x") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=2;
        }
        else
        if (s=="....xxxxx") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=3;
        }
        else
        if (s=="x..xx.xx.") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=0;
        }
        else
        if (s=="xxxxx....") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=1;
        }
        else
        if (s=="...xx.xxx") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=0;
        }
        else
        if (s=="xx.xx.x..") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=1;
        }
        else
        if (s=="xxx.xx...") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=2;
        }
        else
        if (s=="..x.xx.xx") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=3;
        }
        else
        if (s=="xx.xx..xx") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=0;
        }
        else
        if (s==".xxxxxx..") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=1;
        }
        else
        if (s=="xx..xx.xx") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=2;
        }
        else
        if (s=="..xxxxxx.") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=3;
        }
        else
        
        if (s==".xx.xxxx.") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=2;
        }
        else
        if (s=="x..xxx.xx") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=3;
        }
        else
        if (s==".xxxx.xx.") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=0;
        }
        else
        if (s=="xx.xxx..x") 
        {
          Cells[x,y]=8035;
          Rot[x,y]=1;
        }
        else
        
        if (s=="xxxxxxxx.") 
        {
          Cells[x,y]=8037;
          Rot[x,y]=1;
        }
        else
        
        if (s=="xxxxxx.xx") 
        {
          Cells[x,y]=8037;
          Rot[x,y]=2;
        }
        else
        
        if (s==".xxxxxxxx") 
        {
          Cells[x,y]=8037;
          Rot[x,y]=3;
        }
        else
        
        if (s=="xx.xxxxxx") 
        {
          Cells[x,y]=8037;
          Rot[x,y]=0;
        }
        else
        
        if (s=="xxxxxx.xx") 
        {
          Cells[x,y]=8037;
          Rot[x,y]=1;
        }
        else
        
        if (s==".xxxxxxxx") 
        {
          Cells[x,y]=8037;
          Rot[x,y]=2;
        }
        else
        
        if (s=="xx.xxxxxx") 
        {
          Cells[x,y]=8037;
          Rot[x,y]=3;
        }
        else
        
        if (s=="xxxxxxxx.") 
        {
          Cells[x,y]=8037;
          Rot[x,y]=0;
        }
        else
        if (s=="xxxxxx.x.") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=1;
        }
        else
        if (s==".xxxxx.xx") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=2;
        }
        else
        if (s==".x.xxxxxx") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=3;
        }
        else
        if (s=="xx.xxxxx.") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=0;
        }
        else
        if (s=="xxxxxxx..") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=1;
        }
        else
        if (s=="xxx.xx.xx") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=2;
        }
        else
        if (s=="..xxxxxxx") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=3;
        }
        else
        if (s=="xx.xx.xxx") 
        {
          Cells[x,y]=8038;
          Rot[x,y]=0;
        }

        else
        {
         Cells[x,y]=8031;
        }
      }
      if (grid[x,y]==9)
      {
        Rot[x,y]=0;
      }
      // Cells thinned to 7 in the earlier pass all take 8027 with rotation 0.
      if (grid[x,y]==7)
      {
        Cells[x,y]=8027;
        Rot[x,y]=0;
      }
      if (grid[x,y]==600)
      if (x>0)
      if (y>0)
      if (x<SizeX-1)
      if (y<SizeY-1)
      {
        Cells[x,y]=1500+UnityEngine.Random.Range(0,10);
        Cells[x,y]=1514+UnityEngine.Random.Range(0,2);
        // If exactly one x-neighbour and one y-neighbour are type 60 and the opposite two are not,
        // the cell takes a variant from 1511 to 1513, rotated by which corner it is. x-1 with y-1
        // gives 1, x+1 with y-1 gives 2, x+1 with y+1 gives 3, and x-1 with y+1 gives 0. Otherwise
        // it stays 1514 or 1515.
        if (grid[x-1,y]==60)
        if (grid[x+1,y]!=60)
        if (grid[x,y-1]==60)
        if (grid[x,y+1]!=60)
        {
          Cells[x,y]=1511+UnityEngine.Random.Range(0,3);
          Rot[x,y]=1;
        }
        if (grid[x-1,y]!=60)
        if (grid[x+1,y]==60)
        if (grid[x,y-1]==60)
        if (grid[x,y+1]!=60)
        {
          Cells[x,y]=1511+UnityEngine.Random.Range(0,3);
          Rot[x,y]=2;
        }
        if (grid[x-1,y]!=60)
        if (grid[x+1,y]==60)
        if (grid[x,y-1]!=60)
        if (grid[x,y+1]==60)
        {
          Cells[x,y]=1511+UnityEngine.Random.Range(0,3);
          Rot[x,y]=3;
        }
        if (grid[x-1,y]==60)
        if (grid[x+1,y]!=60)
        if (grid[x,y-1]!=60)
        if (grid[x,y+1]==60)
        {
          Cells[x,y]=1511+UnityEngine.Random.Range(0,3);
          Rot[x,y]=0;
        }
      }
      // Type 140 keeps its rotation from the first pass. A second random draw picks between
      // 1520..1523 and 1500..1509 with equal odds.
      if (grid[x,y]==140)
      if (x>0)
      if (y>0)
      if (x<SizeX-1)
      if (y<SizeY-1)
      {
        Cells[x,y]=1520+UnityEngine.Random.Range(0,4);
        if (UnityEngine.Random.Range(0,2)==0)
          Cells[x,y]=1500+UnityEngine.Random.Range(0,10);
      }
      // Types 149, 110 and 150 keep their first-pass rotation and take a random variant from their
      // own ranges. On the border ring they get no cell number here.
      if (grid[x,y]==149)
      if (x>0)
      if (y>0)
      if (x<SizeX-1)
      if (y<SizeY-1)
      {
        Cells[x,y]=1880+UnityEngine.Random.Range(0,5);
      }
      if (grid[x,y]==110)
      if (x>0)
      if (y>0)
      if (x<SizeX-1)
      if (y<SizeY-1)
      {
        Cells[x,y]=1820+UnityEngine.Random.Range(0,6);
      }
      if (grid[x,y]==150)
      if (x>0)
      if (y>0)
      if (x<SizeX-1)
      if (y<SizeY-1)
      {
        Cells[x,y]=1800+UnityEngine.Random.Range(0,10);
      }
//////// ground
      if (grid[x,y]==120)
      {
        Cells[x,y]=8018;
        Rot[x,y]=(x+y*3)%4;
      }
      if (grid[x,y]==121)
      {
        Cells[x,y]=8000+UnityEngine.Random.Range(0,9);
        Rot[x,y]=(x+y*3)%4;
      }
      // Interior cells of a value-130 area, the ones the first pass did not turn into 131.
      if (grid[x,y]==130)
      {
        Cells[x,y]=1610+UnityEngine.Random.Range(0,3);
        Rot[x,y]=(x+y*3)%4;
      }
      if (grid[x,y]==170)
      {
        Cells[x,y]=1840+UnityEngine.Random.Range(0,4);
        Rot[x,y]=(x+y*3)%4;
      }
      if (grid[x,y]==171)
      {
        Cells[x,y]=1890+UnityEngine.Random.Range(0,5);
        Rot[x,y]=(x+y*3)%4;
      }
      if (grid[x,y]==172)
      {
        Cells[x,y]=1900+UnityEngine.Random.Range(0,5);
        Rot[x,y]=(x+y*3)%4;
      }
      // Type 179 becomes cell 0, which LoadCellSourceByIndex and ProcessTile treat as empty, so
      // nothing is drawn or tracked there.
      if (grid[x,y]==179)
      {
        Cells[x,y]=0;
        Rot[x,y]=0;
      }
//////////////////// village
      if (grid[x,y]==90)
      {
        {
          // Type 90 defaults to 1649. Its pattern uses the same row order as the type-8 pattern,
          // with x for types 90 and 91, r for value 1 and . for anything else. The first matching
          // string in the else chain wins. Some matches relabel the cell 91; later type-90
          // neighbours still read it as x, but the last pass's type-90 tests no longer see it.
          Cells[x,y]=1649;
          if (x>0)
          if (y>0)
          if (x<SizeX-1)
          if (y<SizeY-1)
          {
            string s="";
            for (int dy=-1; dy<=1; dy++)
            for (int dx=-1; dx<=1; dx++)
            {
              if (grid[x+dx,y+dy]==90)
              {
                s=s+"x";
              }
              else
              if (grid[x+dx,y+dy]==91)
              {
                s=s+"x";
              }
              else
              if (grid[x+dx,y+dy]==1)
              {
                s=s+"r";
              }
              else s=s+".";
            }        


            if (s=="abc") 
            {

            }
            else
            if (s=="rx.rxxrrr") 
            {
              // Unity's integer Range(0,0) returns 0, so these branches always give exactly 1680.
              // Which corner of the block holds the r cells sets the rotation.
              Cells[x,y]=1680+UnityEngine.Random.Range(0,0);
              Rot[x,y]=3;
            }
            else
            if (s=="rrrrxxrx.") 
            {
              Cells[x,y]=1680+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
            }
            else            
            if (s=="rrrxxr.xr") 
            {
              Cells[x,y]=1680+UnityEngine.Random.Range(0,0);
              Rot[x,y]=1;
            }
            else            
            if (s==".xrxxrrrr") 
            {
              Cells[x,y]=1680+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
            }
            else            
            if (s=="..r.xrrrr") 
            {
              Cells[x,y]=1680+UnityEngine.Random.Range(0,0);
              Rot[x,y]=1;
            }
            else            
            if (s=="rrr.xr..r") 
            {
              Cells[x,y]=1680+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
            }
            else            
            if (s=="rrrrx.r..") 
            {
              Cells[x,y]=1680+UnityEngine.Random.Range(0,0);
              Rot[x,y]=3;
            }
            else
            if (s=="r..rx.rrr") 
            {
              Cells[x,y]=1680+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
            }
            else

            if (s=="rrr.x..x.") 
            {
              // Value 1 fills a whole row or column on one side while the type-90 run continues on
              // the opposite side; these cases give 1670 to 1674.
              Cells[x,y]=1670+UnityEngine.Random.Range(0,5);
              Rot[x,y]=3;
            }
            else            
            if (s==".x..x.rrr") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,5);
              Rot[x,y]=1;
            }
            else            
            if (s=="r..rxxr..") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,5);
              Rot[x,y]=2;
            }
            else            
            if (s=="..rxxr..r") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,5);
              Rot[x,y]=0;
            }
            else            


            if (s=="...xxx...") 
            {
              // A straight type-90 run through the cell gives 1650 to 1654, and the end of a run
              // with a single type-90 neighbour gives 1640 or 1641.
              Cells[x,y]=1650+UnityEngine.Random.Range(0,5);
              Rot[x,y]=0;
            }
            else            
            if (s=="...xx....") 
            {
              Cells[x,y]=1640+UnityEngine.Random.Range(0,2);
              Rot[x,y]=2;
            }
            else            
            if (s=="....xx...") 
            {
              Cells[x,y]=1640+UnityEngine.Random.Range(0,2);
              Rot[x,y]=0;
            }
            else            
            if (s==".x..x..x.") 
            {
              Cells[x,y]=1650+UnityEngine.Random.Range(0,5);
              Rot[x,y]=1;
            }
            else            
            if (s==".x..x....") 
            {
              Cells[x,y]=1640+UnityEngine.Random.Range(0,2);
              Rot[x,y]=3;
            }
            else            
            if (s=="....x..x.") 
            {
              Cells[x,y]=1640+UnityEngine.Random.Range(0,2);
              Rot[x,y]=1;
            }
            else            
            
            if (s=="...xxxrrr") 
            {
              // Type-90 cells with a full row or column of value 1 on one side become 1660 and are
              // relabelled 91.
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
              grid[x,y]=91;
            }
            else            
            if (s=="...xx.rrr") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
              grid[x,y]=91;
            }
            else            
            if (s=="....xcrrr") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
              grid[x,y]=91;
            }
            else            
            if (s=="rrrxxx...") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
              grid[x,y]=91;
            }
            else            
            if (s=="rrr.xx...") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
              grid[x,y]=91;
            }
            else            
            if (s=="rrrxx....") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
              grid[x,y]=91;
            }
            else            


            if (s==".xr.xr.xr") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=3;
              grid[x,y]=91;
            }
            else            
            if (s=="rx.rx.rx.") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=1;
              grid[x,y]=91;
            }
            else            
            
            if (s=="r..rxxr..") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=1;
              grid[x,y]=91;
            }
            else            
            if (s=="..rxxr..r") 
            {
              Cells[x,y]=1660+UnityEngine.Random.Range(0,0);
              Rot[x,y]=3;
              grid[x,y]=91;
            }
            else

            if (s=="r..rxxrrr") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
            }
            else            
            if (s=="..rxxrrrr") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
            }
            else            
            if (s=="rrrrxxr..") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
            }
            else            
            if (s=="rrrxxr..r") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
            }
            else            
            if (s=="rrr.xr.xr") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,0);
              Rot[x,y]=3;
            }
            else            
            if (s==".xr.xrrrr") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,0);
              Rot[x,y]=1;
            }
            else            
            if (s=="rrrrx.rx.") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,0);
              Rot[x,y]=3;
            }
            else            
            if (s=="rx.rx.rrr") 
            {
              Cells[x,y]=1670+UnityEngine.Random.Range(0,0);
              Rot[x,y]=1;
            }

            // Stored only for the DebugMode label.
            Text[x,y]=s;
          }
        }
      }
      if (grid[x,y]==92) // Downtown
      {
        {
          // Type 92 follows the type-90 scheme without the 91 relabel: x for type 92, r for value
          // 1 and . otherwise. The first match in the else chain wins, and the default is 1720.
          Cells[x,y]=1720;
          if (x>0)
          if (y>0)
          if (x<SizeX-1)
          if (y<SizeY-1)
          {
            string s="";
            for (int dy=-1; dy<=1; dy++)
            for (int dx=-1; dx<=1; dx++)
            {
              if (grid[x+dx,y+dy]==92)
              {
                s=s+"x";
              }
              else
              if (grid[x+dx,y+dy]==1)
              {
                s=s+"r";
              }
              else s=s+".";
            }        


            if (s=="abc") 
            {

            }
            else
            if (s=="rx.rxxrrr") 
            {
              Cells[x,y]=1711+UnityEngine.Random.Range(0,0);
              Rot[x,y]=3;
            }
            else
            if (s=="rrrrxxrx.") 
            {
              Cells[x,y]=1711+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
            }
            else            
            if (s=="rrrxxr.xr") 
            {
              Cells[x,y]=1711+UnityEngine.Random.Range(0,0);
              Rot[x,y]=1;
            }
            else            
            if (s==".xrxxrrrr") 
            {
              Cells[x,y]=1711+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
            }
            else            
            if (s=="..r.xrrrr") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=1;
            }
            else            
            if (s=="rrr.xr..r") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=0;
            }
            else            
            if (s=="rrrrx.r..") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=3;
            }
            else
            if (s=="r..rx.rrr") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=2;
            }
            else

            if (s=="..rxxrrrr") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=1;
            }
            else            
            if (s=="rrrxxr..r") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=0;
            }
            else            
            if (s=="rrrrxxr..") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=3;
            }
            else            
            if (s=="r..rxxrrr") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=2;
            }
            else            
            if (s==".xr.xrrrr") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=1;
            }
            else            
            if (s=="rrr.xr.xr") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=0;
            }
            else            
            if (s=="rrrrx.rx.") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=3;
            }
            else            
            if (s=="rx.rx.rrr") 
            {
              Cells[x,y]=1710+UnityEngine.Random.Range(0,5);
              Rot[x,y]=2;
            }



            else
            if (s==".xr.xr.xr") 
            {
              // Cells with value 1 along one full side pick one of ten variants, 1750 to 1759.
              Cells[x,y]=1750+UnityEngine.Random.Range(0,10);
              Rot[x,y]=1;
            }
            else            
            if (s=="rx.rx.rx.") 
            {
              Cells[x,y]=1750+UnityEngine.Random.Range(0,10);
              Rot[x,y]=3;
            }
            else            
            if (s=="rrrxxx...") 
            {
              Cells[x,y]=1750+UnityEngine.Random.Range(0,10);
              Rot[x,y]=0;
            }
            else            
            if (s=="...xxxrrr") 
            {
              Cells[x,y]=1750+UnityEngine.Random.Range(0,10);
              Rot[x,y]=2;
            }
            else            


            if (s=="rrrxxxrrr") 
            {
              // Value-1 rows on two opposite sides give 1740 to 1744, and value 1 on three sides
              // gives exactly 1745.
              Cells[x,y]=1740+UnityEngine.Random.Range(0,5);
              Rot[x,y]=2;
            }
            else            
            if (s=="rxrrxrrxr") 
            {
              Cells[x,y]=1740+UnityEngine.Random.Range(0,5);
              Rot[x,y]=1;
            }
            else            

            if (s=="rrrrxrrxr") 
            {
              Cells[x,y]=1745+UnityEngine.Random.Range(0,0);
              Rot[x,y]=3;
            }
            else            
            if (s=="rxrrxrrrr") 
            {
              Cells[x,y]=1745+UnityEngine.Random.Range(0,0);
              Rot[x,y]=1;
            }
            else            
            if (s=="rrrrxxrrr") 
            {
              Cells[x,y]=1745+UnityEngine.Random.Range(0,0);
              Rot[x,y]=2;
            }
            else            
            if (s=="rrrxxrrrr") 
            {
              Cells[x,y]=1745+UnityEngine.Random.Range(0,0);
              Rot[x,y]=0;
            }
            
            else            
            if (s=="xxxxxxrrr") 
            {
              Cells[x,y]=1750+UnityEngine.Random.Range(0,10);
              Rot[x,y]=1;
            }
            else            
            if (s=="rxxrxxrxx") 
            {
              Cells[x,y]=1750+UnityEngine.Random.Range(0,10);
              Rot[x,y]=3;
            }
            else            
            if (s=="rrrxxxxxx") 
            {
              Cells[x,y]=1750+UnityEngine.Random.Range(0,10);
              Rot[x,y]=0;
            }
            else            
            if (s=="xxrxxrxxr") 
            {
              Cells[x,y]=1750+UnityEngine.Random.Range(0,10);
              Rot[x,y]=2;
            }
            

            Text[x,y]=s;
          }
        }
      }
      if (grid[x,y]==131) // city houses
      {
        {
          // Ring cells (131) start as 1580 to 1589. The rotation first faces a side that is not
          // 131 and is then overridden to face a value-1 neighbour. Among several candidates the
          // later test wins, in the order x-1, y-1, x+1, y+1.
          Cells[x,y]=1580+UnityEngine.Random.Range(0,10);
          if (grid[x-1,y]!=131)
          {
            Rot[x,y]=2;
          }
          if (grid[x,y-1]!=131)
          {
            Rot[x,y]=3;
          }
          if (grid[x+1,y]!=131)
          {
            Rot[x,y]=0;
          }
          if (grid[x,y+1]!=131)
          {
            Rot[x,y]=1;
          }
          if (grid[x-1,y]==1)
          {
            Rot[x,y]=2;
          }
          if (grid[x,y-1]==1)
          {
            Rot[x,y]=3;
          }
          if (grid[x+1,y]==1)
          {
            Rot[x,y]=0;
          }
          if (grid[x,y+1]==1)
          {
            Rot[x,y]=1;
          }

          // On every fifth column or row (x or y divisible by 5), a ring cell facing along that
          // axis whose back neighbour is interior 130 becomes 1600 to 1604. For example, cell
          // (10,4) with rotation 1 and type 130 at (10,3) qualifies.
          if ((x%5)==0)
          if (Rot[x,y]==1)
          if (grid[x,y-1]==130)
          {
            Cells[x,y]=1600+UnityEngine.Random.Range(0,5);
          }
          if ((x%5)==0)
          if (Rot[x,y]==3)
          if (grid[x,y+1]==130)
          {
            Cells[x,y]=1600+UnityEngine.Random.Range(0,5);
          }

          if ((y%5)==0)
          if (Rot[x,y]==0)
          if (grid[x-1,y]==130)
          {
            Cells[x,y]=1600+UnityEngine.Random.Range(0,5);
          }
          if ((y%5)==0)
          if (Rot[x,y]==2)
          if (grid[x+1,y]==130)
          {
            Cells[x,y]=1600+UnityEngine.Random.Range(0,5);
          }
 
          // Ring corners, where two adjacent sides are not 131, become 1590 to 1594, rotated by
          // which corner they are; these override the choices above.
          if (grid[x-1,y]!=131)
          if (grid[x,y-1]!=131)
          {
            Cells[x,y]=1590+UnityEngine.Random.Range(0,5);
            Rot[x,y]=2;
          }
          if (grid[x,y-1]!=131)
          if (grid[x+1,y]!=131)
          {
            Cells[x,y]=1590+UnityEngine.Random.Range(0,5);
            Rot[x,y]=3;
          }
          if (grid[x+1,y]!=131)
          if (grid[x,y+1]!=131)
          {
            Cells[x,y]=1590+UnityEngine.Random.Range(0,5);
            Rot[x,y]=0;
          }
          if (grid[x,y+1]!=131)
          if (grid[x-1,y]!=131)
          {
            Cells[x,y]=1590+UnityEngine.Random.Range(0,5);
            Rot[x,y]=1;
          }

          // grid/10 != 13 uses integer division to mean a value outside 130..139, so 130 and 131
          // count as inside while 60 (60/10 = 6) does not. A ring cell with three such outside
          // sides becomes 1620, since Range(0,0) adds nothing, and its rotation is chosen by which
          // side remains inside.
          if (grid[x-1,y]/10!=13)
          if (grid[x,y-1]/10!=13)
          if (grid[x+1,y]/10!=13)
          {
            Cells[x,y]=1620+UnityEngine.Random.Range(0,0);
            Rot[x,y]=3;
          }
          
          if (grid[x,y-1]/10!=13)
          if (grid[x+1,y]/10!=13)
          if (grid[x,y+1]/10!=13)
          {
            Cells[x,y]=1620+UnityEngine.Random.Range(0,0);
            Rot[x,y]=0;
          }
          
          if (grid[x-1,y]/10!=13)
          if (grid[x,y+1]/10!=13)
          if (grid[x+1,y]/10!=13)
          {
            Cells[x,y]=1620+UnityEngine.Random.Range(0,0);
            Rot[x,y]=1;
          }
          
          if (grid[x-1,y]/10!=13)
          if (grid[x,y-1]/10!=13)
          if (grid[x,y+1]/10!=13)
          {
            Cells[x,y]=1620+UnityEngine.Random.Range(0,0);
            Rot[x,y]=2;
          }
        }
      }
      if (grid[x,y]==152) // church houses
      {
        {
          // Type 152 cells default to 1876, and x in the pattern marks only type 152. These are
          // separate ifs rather than an else chain, but the strings differ, so at most one
          // applies.
          Cells[x,y]=1876;
          if (x>0)
          if (y>0)
          if (x<SizeX-1)
          if (y<SizeY-1)
          {
            string s="";
            for (int dy=-1; dy<=1; dy++)
            for (int dx=-1; dx<=1; dx++)
            {
              if (grid[x+dx,y+dy]==152)
              {
                s=s+"x";
              }
              else s=s+".";
            }
            Text[x,y]=s;

            // Run ends give 1872, straight runs 1873 (also with one extra diagonal 152), corners
            // 1871 and T-shapes 1875. The last group, with a full row or column beside the cell,
            // gives 1874.
            if (s=="....x..x.") 
            {
              Cells[x,y]=1872;
              Rot[x,y]=0;
            }
            if (s=="...xx....") 
            {
              Cells[x,y]=1872;
              Rot[x,y]=1;
            }
            if (s==".x..x....") 
            {
              Cells[x,y]=1872;
              Rot[x,y]=2;
            }
            if (s=="....xx...") 
            {
              Cells[x,y]=1872;
              Rot[x,y]=3;
            }
            if (s==".x..x..x.") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=1;
            }
            if (s==".xx.x..x.") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=1;
            }
            if (s==".x..x.xx.") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=1;
            }
            if (s==".x..x..xx") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=1;
            }
            if (s=="xx..x..x.") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=1;
            }
            if (s=="...xxx...") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=2;
            }
            if (s=="x..xxx...") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=2;
            }
            if (s=="...xxx..x") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=2;
            }
            if (s=="..xxxx...") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=2;
            }
            if (s=="...xxxx..") 
            {
              Cells[x,y]=1873;
              Rot[x,y]=2;
            }
            if (s=="...xx.xx.") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=2;
            }
            if (s=="xx.xx....") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=3;
            }
            if (s==".xx.xx...") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=0;
            }
            if (s=="....xx.xx") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=1;
            }
            if (s=="...xx..x.") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=2;
            }
            if (s==".x.xx....") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=3;
            }
            if (s==".x..xx...") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=0;
            }
            if (s=="....xx.x.") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=1;
            }
            if (s=="....x.xx.") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=0;
            }
            if (s=="x..xx....") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=1;
            }
            if (s==".xx.x....") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=2;
            }
            if (s=="....xx..x") 
            {
              Cells[x,y]=1871;
              Rot[x,y]=3;
            }

            if (s==".x.xxx...") 
            {
              Cells[x,y]=1875;
              Rot[x,y]=1;
            }
            if (s==".x..xx.x.") 
            {
              Cells[x,y]=1875;
              Rot[x,y]=2;
            }
            if (s=="...xxx.x.") 
            {
              Cells[x,y]=1875;
              Rot[x,y]=3;
            }
            if (s==".x.xx..x.") 
            {
              Cells[x,y]=1875;
              Rot[x,y]=0;
            }
            

            if (s=="....x.xxx") 
            {
              Cells[x,y]=1874;
              Rot[x,y]=2;
            }
            if (s=="x..xx.x..") 
            {
              Cells[x,y]=1874;
              Rot[x,y]=3;
            }
            if (s=="xxx.x....") 
            {
              Cells[x,y]=1874;
              Rot[x,y]=0;
            }
            if (s=="..x.xx..x") 
            {
              Cells[x,y]=1874;
              Rot[x,y]=1;
            }


          }
        }
      }
      if (grid[x,y]==153) // church walls
      {
        {
          // Type 153 uses the same scheme with its own numbers: 1862 for ends, 1863 for straight
          // runs, 1861 for corners and 1865 for T-shapes, with 1866 as the default.
          Cells[x,y]=1866;
          if (x>0)
          if (y>0)
          if (x<SizeX-1)
          if (y<SizeY-1)
          {
            string s="";
            for (int dy=-1; dy<=1; dy++)
            for (int dx=-1; dx<=1; dx++)
            {
              if (grid[x+dx,y+dy]==153)
              {
                s=s+"x";
              }
              else s=s+".";
            }
            Text[x,y]=s;

            if (s=="....x..x.") 
            {
              Cells[x,y]=1862;
              Rot[x,y]=0;
            }
            if (s=="...xx....") 
            {
              Cells[x,y]=1862;
              Rot[x,y]=1;
            }
            if (s==".x..x....") 
            {
              Cells[x,y]=1862;
              Rot[x,y]=2;
            }
            if (s=="....xx...") 
            {
              Cells[x,y]=1862;
              Rot[x,y]=3;
            }
            if (s=="....x.xx.") 
            {
              Cells[x,y]=1862;
              Rot[x,y]=0;
            }
            if (s=="x..xx....") 
            {
              Cells[x,y]=1862;
              Rot[x,y]=1;
            }
            if (s==".xx.x....") 
            {
              Cells[x,y]=1862;
              Rot[x,y]=2;
            }
            if (s=="....xx..x") 
            {
              Cells[x,y]=1862;
              Rot[x,y]=3;
            }
            if (s==".x..x..x.") 
            {
              Cells[x,y]=1863;
              Rot[x,y]=1;
            }
            if (s=="...xxx...") 
            {
              Cells[x,y]=1863;
              Rot[x,y]=2;
            }
            if (s=="...xx.xx.") 
            {
              Cells[x,y]=1861;
              Rot[x,y]=2;
            }
            if (s=="xx.xx....") 
            {
              Cells[x,y]=1861;
              Rot[x,y]=3;
            }
            if (s==".xx.xx...") 
            {
              Cells[x,y]=1861;
              Rot[x,y]=0;
            }
            if (s=="....xx.xx") 
            {
              Cells[x,y]=1861;
              Rot[x,y]=1;
            }
            if (s=="...xx..x.") 
            {
              Cells[x,y]=1861;
              Rot[x,y]=2;
            }
            if (s==".x.xx....") 
            {
              Cells[x,y]=1861;
              Rot[x,y]=3;
            }
            if (s==".x..xx...") 
            {
              Cells[x,y]=1861;
              Rot[x,y]=0;
            }
            if (s=="....xx.x.") 
            {
              Cells[x,y]=1861;
              Rot[x,y]=1;
            }

            if (s==".x.xxx...") 
            {
              Cells[x,y]=1865;
              Rot[x,y]=1;
            }
            if (s==".x..xx.x.") 
            {
              Cells[x,y]=1865;
              Rot[x,y]=2;
            }
            if (s=="...xxx.x.") 
            {
              Cells[x,y]=1865;
              Rot[x,y]=3;
            }
            if (s==".x.xx..x.") 
            {
              Cells[x,y]=1865;
              Rot[x,y]=0;
            }
          }
        }
      }
      if (grid[x,y]==160)
      {
        {
          // Type 160 is always 1831. Only the two listed patterns change its rotation: 2 when row
          // y-1 holds no type 160, and 0 when row y+1 is all value 1. Every other type-160 cell
          // keeps rotation 0.
          Cells[x,y]=1831;
          if (x>0)
          if (y>0)
          if (x<SizeX-1)
          if (y<SizeY-1)
          {
            string s="";
            for (int dy=-1; dy<=1; dy++)
            for (int dx=-1; dx<=1; dx++)
            {
              if (grid[x+dx,y+dy]==160)
              {
                s=s+"x";
              }
              else if (grid[x+dx,y+dy]==1)
              {
                s=s+"r";
              }
              else s=s+".";
            }
            Text[x,y]=s;

            if (s=="...xxxxxx") 
            {
              Cells[x,y]=1831;
              Rot[x,y]=2;
            }
            if (s=="xxxxxxrrr") 
            {
              Cells[x,y]=1831;
              Rot[x,y]=0;
            }
          }
        }
      }
    }


    for (int x=0; x<SizeX;x++)
    for (int y=0; y<SizeY;y++)
    {
      // The last pass replaces straight value-1 tiles (8010) based on what now sits next to them.
      // Every test requires the cell to still be 8010, so the first rule that fires decides and
      // the later ones are skipped.
      if (grid[x,y]==1)
      if (x>0)
      if (y>0)
      if (x<SizeX-1)
      if (y<SizeY-1)
      {
        // A 4-neighbour holding 1881 or 1882 turns the cell into 1701.
        if (Cells[x,y]==8010)
        if (Cells[x,y-1]>=1881)
        if (Cells[x,y-1]<=1882)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (Cells[x-1,y]>=1881)
        if (Cells[x-1,y]<=1882)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (Cells[x,y+1]>=1881)
        if (Cells[x,y+1]<=1882)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (Cells[x+1,y]>=1881)
        if (Cells[x+1,y]<=1882)
        {
          Cells[x,y]=1701;
        }

         // The range 1875..1875 is just the cell number 1875, which the type-152 rules give to
         // T-shapes.
         if (Cells[x,y]==8010)
        if (Cells[x,y-1]>=1875)
        if (Cells[x,y-1]<=1875)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (Cells[x-1,y]>=1875)
        if (Cells[x-1,y]<=1875)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (Cells[x,y+1]>=1875)
        if (Cells[x,y+1]<=1875)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (Cells[x+1,y]>=1875)
        if (Cells[x+1,y]<=1875)
        {
          Cells[x,y]=1701;
        }

        // A neighbour of type 60 or 61, which covers the strip cells, or with cell number 1820 to
        // 1822, makes the cell 8012.
        if (Cells[x,y]==8010)
        if (grid[x,y-1]==60)
        {
          Cells[x,y]=8012;
        }

        if (Cells[x,y]==8010)
        if (grid[x,y+1]==60)
        {
          Cells[x,y]=8012;
        }

        if (Cells[x,y]==8010)
        if (grid[x-1,y]==60)
        {
          Cells[x,y]=8012;
        }

        if (Cells[x,y]==8010)
        if (grid[x+1,y]==60)
        {
          Cells[x,y]=8012;
        }
        if (Cells[x,y]==8010)
        if (grid[x,y-1]==61)
        {
          Cells[x,y]=8012;
        }

        if (Cells[x,y]==8010)
        if (grid[x,y+1]==61)
        {
          Cells[x,y]=8012;
        }

        if (Cells[x,y]==8010)
        if (grid[x-1,y]==61)
        {
          Cells[x,y]=8012;
        }

        if (Cells[x,y]==8010)
        if (grid[x+1,y]==61)
        {
          Cells[x,y]=8012;
        }

        if (Cells[x,y]==8010)
        if (Cells[x,y-1]>=1820)
        if (Cells[x,y-1]<=1822)
        {
          Cells[x,y]=8012;
        }
        if (Cells[x,y]==8010)
        if (Cells[x-1,y]>=1820)
        if (Cells[x-1,y]<=1822)
        {
          Cells[x,y]=8012;
        }
        if (Cells[x,y]==8010)
        if (Cells[x,y+1]>=1820)
        if (Cells[x,y+1]<=1822)
        {
          Cells[x,y]=8012;
        }
        if (Cells[x,y]==8010)
        if (Cells[x+1,y]>=1820)
        if (Cells[x+1,y]<=1822)
        {
          Cells[x,y]=8012;
        }
        // Next to a cell still typed 90, the cell becomes 1701 when that neighbour's rotation is
        // odd for a y-neighbour or even for an x-neighbour. Cells relabelled 91 are not tested.
        if (Cells[x,y]==8010)
        if (grid[x,y-1]==90)
        if (Rot[x,y-1]%2!=0)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (grid[x-1,y]==90)
        if (Rot[x-1,y]%2==0)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (grid[x,y+1]==90)
        if (Rot[x,y+1]%2!=0)
        {
          Cells[x,y]=1701;
        }
        if (Cells[x,y]==8010)
        if (grid[x+1,y]==90)
        if (Rot[x+1,y]%2==0)
        {
          Cells[x,y]=1701;
        }


        // Turns pairs of straight cells into 1703/1702 every ten rows or columns. When y is
        // divisible by 10, the pair (x,y) and (x,y-1) becomes 1703 and 1702, rotated 1; when y%10
        // is 5 the numbers swap and the rotation is 3. For example, straight cells at y=20 and
        // y=19 give 1703 at 20 and 1702 at 19. The x direction does the same with x-1, using
        // rotations 2 and 0.
        if (Cells[x,y]==8010)
        if (Cells[x,y-1]==8010)
        if ((y%10)==0)
        { 
          Cells[x,y]=1703;
          Cells[x,y-1]=1702;
          Rot[x,y]=1;
          Rot[x,y-1]=1;
        }
        if (Cells[x,y]==8010)
        if (Cells[x,y-1]==8010)
        if ((y%10)==5)
        { 
          Cells[x,y]=1702;
          Cells[x,y-1]=1703;
          Rot[x,y]=3;
          Rot[x,y-1]=3;
        }
 
        if (Cells[x,y]==8010)
        if (Cells[x-1,y]==8010)
        if ((x%10)==0)
        { 
          Cells[x,y]=1702;
          Cells[x-1,y]=1703;
          Rot[x,y]=2;
          Rot[x-1,y]=2;
        }
        if (Cells[x,y]==8010)
        if (Cells[x-1,y]==8010)
        if ((x%10)==5)
        { 
          Cells[x,y]=1703;
          Cells[x-1,y]=1702;
          Rot[x,y]=0;
          Rot[x-1,y]=0;
        }
      }
    }
  }
 

  /// <summary>
  /// Writes the grid, cell-number and rotation arrays as text under Application.dataPath in
  /// Resources/Maps, named after Templates[0], so that LoadWorld can later read the file back as a
  /// TextAsset. The format is SizeX, then SizeY, then for every x and, within it, every y, three
  /// lines: grid, Cells and Rot. A 128×128 world gives 2 + 49152 lines.
  /// </summary>
  void SaveWorld()
  {
    Debug.Log("SaveWorld");
    Debug.Log(SizeX);
    Debug.Log(SizeY);

    // StreamWriter replaces any existing file with this name, and the Maps folder must already
    // exist.
    System.IO.StreamWriter file=new System.IO.StreamWriter(Application.dataPath+"/Resources/Maps/"+Templates[0].name+".txt");

    file.WriteLine(SizeX);
    file.WriteLine(SizeY);

    for (int x=0;x<SizeX;x++) 
    for (int y=0;y<SizeY;y++) 
    {
     file.WriteLine(grid[x,y]);
     file.WriteLine(Cells[x,y]);
     file.WriteLine(Rot[x,y]);
    }

    file.Close();
  }


  /// <summary>
  /// Reads the file SaveWorld wrote, as the Resources TextAsset at Maps/&lt;template name&gt;, in
  /// the same x-major order with three lines per cell. The sizes come from the file and replace
  /// SizeX and SizeY; they must not exceed 130, and every line must parse as an integer or
  /// int.Parse throws. If no such resource exists, dataFile is null and dataFile.text throws.
  /// </summary>
  void LoadWorld()
  {
    Debug.Log("LoadWorld1");
	  // Logs wall-clock seconds and milliseconds before and after the load as a rough timing.
	  Debug.Log("LoadWorld Time Before "+System.DateTime.Now.Second.ToString()+"s "+System.DateTime.Now.Millisecond.ToString()+"ms");

    string TextFileName="Maps/"+Templates[0].name;
    // Resources.Load takes the path without its extension, so the saved .txt file is found as
    // Maps/<name>.
    TextAsset dataFile  = Resources.Load(TextFileName,typeof(TextAsset)) as TextAsset;       
  
    System.IO.StringReader Reader = new System.IO.StringReader( dataFile.text );
    SizeX = int.Parse(Reader.ReadLine());
    SizeY = int.Parse(Reader.ReadLine());
    Debug.Log(SizeX);
    Debug.Log(SizeY);

    for (int x=0;x<SizeX;x++) 
    for (int y=0;y<SizeY;y++) 
    {
     grid[x,y]=int.Parse(Reader.ReadLine());
     Cells[x,y]=int.Parse(Reader.ReadLine());
     Rot[x,y]=int.Parse(Reader.ReadLine());
    }

    Reader.Close();

	  Debug.Log("LoadWorld Time After "+System.DateTime.Now.Second.ToString()+"s "+System.DateTime.Now.Millisecond.ToString()+"ms");
  }

  /// <summary>
  /// Builds the map texture: one pixel per cell, coloured by grid type, with unlisted types drawn
  /// black. Unity textures put row 0 at the bottom, matching cell z=0; OnGUI flips z when placing
  /// its marker.
  /// </summary>
  void CreateMap()
  {
    image=new Texture2D(SizeX,SizeY);

    // The colour for type 60, given as 0..255 components divided into Unity's 0..1 range.
    Color c=new Color(176/255f,64/255f,0);
    for (int x=0;x<SizeX;x++)
    for (int y=0;y<SizeY;y++)
    {
      // Columns 0 to 2 and rows 0 to 2, plus the last two columns and rows, are cleared whatever
      // their type.
      if (x<3) 
      { 
       image.SetPixel(x,y,Color.clear); 
       continue;
      }
      if (y<3) 
      { 
       image.SetPixel(x,y,Color.clear); 
       continue;
      }
      if (x>=SizeX-2) 
      { 
       image.SetPixel(x,y,Color.clear); 
       continue;
      }
      if (y>=SizeY-2) 
      { 
       image.SetPixel(x,y,Color.clear); 
       continue;
      }

      if (grid[x,y]==0)
      {
        image.SetPixel(x,y,Color.clear);
        continue;
      }
      if (grid[x,y]==1)
      {
        image.SetPixel(x,y,Color.gray);
        continue;
      }
      if (grid[x,y]==2)
      {
        image.SetPixel(x,y,Color.red);
        continue;
      }
      if (grid[x,y]==3)
      {
        image.SetPixel(x,y,Color.green);
        continue;
      }
      if (grid[x,y]==4)
      {
        image.SetPixel(x,y,Color.green);
        continue;
      }
      if (grid[x,y]==5)
      {
        image.SetPixel(x,y,Color.yellow);
        continue;
      }
      if (grid[x,y]==6)
      {
        image.SetPixel(x,y,Color.cyan);
        continue;
      }
      if (grid[x,y]==8)
      {
        image.SetPixel(x,y,Color.green);
        continue;
      }
      if (grid[x,y]==9)
      {
        image.SetPixel(x,y,Color.blue);
        continue;
      }

      if (grid[x,y]==60)
      {
        image.SetPixel(x,y,c);
        continue;
      }
      if (grid[x,y]==110)
      {
        image.SetPixel(x,y,Color.yellow);
        continue;
      }

      if (grid[x,y]==120)
      {
        image.SetPixel(x,y,Color.yellow);
        continue;
      }

      if (grid[x,y]==121)
      {
        image.SetPixel(x,y,Color.red);
        continue;
      }

      if (grid[x,y]==122)
      {
        image.SetPixel(x,y,Color.cyan);
        continue;
      }

      if (grid[x,y]==130)
      {
        image.SetPixel(x,y,Color.yellow);
        continue;
      }

      if (grid[x,y]==131)
      {
        image.SetPixel(x,y,Color.red);
        continue;
      }

      if (grid[x,y]==140)
      {
        image.SetPixel(x,y,Color.cyan);
        continue;
      }

      if (grid[x,y]==170)
      {
        image.SetPixel(x,y,Color.clear);
        continue;
      }

      if (grid[x,y]==171)
      {
        image.SetPixel(x,y,Color.yellow);
        continue;
      }
      
     
      if (grid[x,y]==179)
      {
        image.SetPixel(x,y,Color.clear);
        continue;
      }
      
      
      image.SetPixel(x,y,Color.black);
    }

    // Repeat wrapping lets the minimap window in OnGUI run past a texture edge and continue from
    // the opposite side. Apply uploads the SetPixel changes.
    image.wrapMode=TextureWrapMode.Repeat;
    image.Apply();
  }

  /// <summary>
  /// Runs the one-time build in a fixed order: settings, materials, the grid (generated or loaded),
  /// clusters, the cell cache, and road tracks handed to RoadManager. Only then is Loaded set to 1,
  /// so UpdateScene starts streaming.
  /// </summary>
  private void Start()    
  {
    Loaded=0;
    // A fixed seed makes the passes that do not reseed per cell produce the same variants on each
    // run.
    UnityEngine.Random.seed=1234567;
    SteeringControl=PlayerPrefs.GetInt("SteeringControl",0);
    Range=PlayerPrefs.GetInt("RenderRange",8);
    DoRenderTrees=PlayerPrefs.GetInt("DoRenderTrees",1);
    DoRenderGrass=PlayerPrefs.GetInt("DoRenderGrass",1);

    // WorldTracks is static, so tracks from an earlier run of Start would otherwise remain in it.
    WorldTracks.Clear();
    CreateMaterials();
    // Mode 0 regenerates and saves, so later runs can load the saved map instead. Mode 2 does
    // neither, which leaves Cells at whatever values it already holds.
    if (LoadWorldFromCache==0)
    {
      CreateRandomWorld();
      SaveWorld();
      CreateMap();
    }
    else
    if (LoadWorldFromCache!=2)
    {
      LoadWorld();
      CreateMap();
    }


    // (Size+5)/5 clusters per side covers the partial last cluster: 128 cells need 26 clusters of
    // 5, and (128+5)/5 = 26.
    for (int x=0;x<(SizeX+ClusterSize)/ClusterSize; x++)
    for (int z=0;z<(SizeY+ClusterSize)/ClusterSize; z++)
    {
      Clusters[x,z]=new Cluster();
      Clusters[x,z].Cells=0;
      Clusters[x,z].Triangles=0;
    }

    Debug.Log("Load all cells that exist in world");
    // Every cell number in use is cached before the road pass, because ProcessRoad and later
    // ProcessTile read CellSource directly without loading it.
    for (int x=0;x<SizeX; x++)
    for (int z=0;z<SizeY; z++)
    {
      LoadCellSourceByIndex(Cells[x,z]);
    }

    Debug.Log("Create Roads");
    {
      // An object named _Roads is required; if Find returns null, GetComponent throws and Start
      // stops before Loaded is set.
      GameObject g=GameObject.Find("_Roads");
      RoadManager r=g.GetComponent<RoadManager>();
      for (int x=0;x<SizeX; x++)
      for (int z=0;z<SizeY; z++)
      {
        // Corners of cell (x,z) in world space, going around as (x,z), (x,z+1), (x+1,z+1) and
        // (x+1,z) in cell units. Shifting this order by Rot quarter turns rotates the cell's
        // content; for example, Rot 1 starts from P3.
        Vector3 P0=new Vector3(CellSize*x,0,CellSize*z);
        Vector3 P1=new Vector3(CellSize*x,0,CellSize*z+CellSize);
        Vector3 P2=new Vector3(CellSize*x+CellSize,0,CellSize*z+CellSize);
        Vector3 P3=new Vector3(CellSize*x+CellSize,0,CellSize*z);
        if (Rot[x,z]==0)
        {
          ProcessRoad(Cells[x,z],x,z,0,P0,P1,P2,P3);
        }
        else
        if (Rot[x,z]==1)
        {
          ProcessRoad(Cells[x,z],x,z,0,P3,P0,P1,P2);
        }
        else
        if (Rot[x,z]==2)
        {
          ProcessRoad(Cells[x,z],x,z,0,P2,P3,P0,P1);
        }
        if (Rot[x,z]==3)
        {
          ProcessRoad(Cells[x,z],x,z,0,P1,P2,P3,P0);
        }
      }

      // UpdateScene needs both objects; they are looked up here, before Loaded is set.
      Scene=GameObject.Find("_Scene");
      MainCamera=GameObject.Find("_MainCamera");

      if (r!=null)
      {
        Debug.Log("Total roadpoints in the world: "+WorldTracks.Count.ToString());
        r.PointsFrom.Clear();
        r.PointsTo.Clear();
        r.PointsType.Clear();
        // Copies each segment's endpoints and type into RoadManager's three parallel lists, index
        // for index, before StartManager runs.
        for (int p=0;p<WorldTracks.Count;p++)
        {
          r.PointsFrom.Add(WorldTracks[p].p0);
          r.PointsTo.Add(WorldTracks[p].p1);
          r.PointsType.Add(WorldTracks[p].Type);
        }

        Debug.Log("Start Road Manager");
        r.StartManager();

        Debug.Log("Start Traffic Manager");
        GameObject c=GameObject.Find("_World");
        GameObject PlayerCar=GameObject.Find("BuyHybrid");
        // The player car is looked up only to log an error when it is absent.
        if (PlayerCar==null)
        {
          Debug.LogError("No Player");
        }

        // c is used without a null check, so an object named _World must exist; a TileGenerator
        // component on it is optional.
        TileGenerator t=c.GetComponent<TileGenerator>();
        if (t!=null) 
        {
          t.StartManager();
        }
      }
    }

    Debug.Log("World creation done !!!!!!!!!!!!!!!!!!!!");
    Loaded=1;
  }

  /// <summary>
  /// Fills the static MaterialBuffers list with one entry for each material index from 0 to 116,
  /// added in index order so that list position equals index. Each path names a material resource,
  /// and some indices share a path.
  /// </summary>
  void CreateMaterials()
  {
    // Supplies the second constructor argument for material indices 11 and 101; every other entry
    // passes a literal.
    int DX=1;

    MaterialBuffers.Clear();
    MaterialBuffers.Add(new MaterialBuffery(0,1,0,"Materials/grass"));
    MaterialBuffers.Add(new MaterialBuffery(1,1,0,"Materials/1001) RoadTextures"));
    MaterialBuffers.Add(new MaterialBuffery(2,1,0,"Materials/1002) Collider"));
    MaterialBuffers.Add(new MaterialBuffery(3,1,0,"Materials/1023) Mud"));
    MaterialBuffers.Add(new MaterialBuffery(4,1,1,"Materials/1004) Grass"));
    MaterialBuffers.Add(new MaterialBuffery(5,0,0,"Materials/1005) Vegetation"));
    MaterialBuffers.Add(new MaterialBuffery(6,1,0,"Materials/1006) Pavement"));
    MaterialBuffers.Add(new MaterialBuffery(7,1,0,"Materials/1007) RoadShoulders"));
    MaterialBuffers.Add(new MaterialBuffery(8,1,0,"Materials/1008) Building"));
    MaterialBuffers.Add(new MaterialBuffery(9,1,0,"Materials/1009) Building"));
    MaterialBuffers.Add(new MaterialBuffery(10,1,0,"Materials/1010) Building"));
    MaterialBuffers.Add(new MaterialBuffery(11,DX,0,"Materials/1011) RoadTrack"));
    MaterialBuffers.Add(new MaterialBuffery(12,1,0,"Materials/1012) Signs"));
    MaterialBuffers.Add(new MaterialBuffery(13,1,0,"Materials/1013) Corn"));
    MaterialBuffers.Add(new MaterialBuffery(14,1,0,"Materials/1014) Road"));
    MaterialBuffers.Add(new MaterialBuffery(15,1,0,"Materials/1015) RoadShoulders"));
    MaterialBuffers.Add(new MaterialBuffery(16,1,0,"Materials/1016) ChainFence"));
    MaterialBuffers.Add(new MaterialBuffery(17,1,0,"Materials/1017) CementWall"));
    MaterialBuffers.Add(new MaterialBuffery(18,1,0,"Materials/1018) Village1"));
    MaterialBuffers.Add(new MaterialBuffery(19,1,0,"Materials/1019) Village2"));
    MaterialBuffers.Add(new MaterialBuffery(20,1,0,"Materials/1020) Village3"));
    MaterialBuffers.Add(new MaterialBuffery(21,1,0,"Materials/1021) Asphalt"));
    MaterialBuffers.Add(new MaterialBuffery(22,1,1,"Materials/1022) Dirt"));
    MaterialBuffers.Add(new MaterialBuffery(23,1,0,"Materials/1023) Mud"));
    MaterialBuffers.Add(new MaterialBuffery(24,1,0,"Materials/1024) Highway"));
    MaterialBuffers.Add(new MaterialBuffery(25,1,0,"Materials/1025) RoadFence"));
    MaterialBuffers.Add(new MaterialBuffery(26,1,0,"Materials/1026) WallBrick"));
    MaterialBuffers.Add(new MaterialBuffery(27,1,0,"Materials/1027) WallCement"));
    MaterialBuffers.Add(new MaterialBuffery(28,1,0,"Materials/1028) RockWall"));
    MaterialBuffers.Add(new MaterialBuffery(29,1,0,"Materials/1029) WoodTile"));
    MaterialBuffers.Add(new MaterialBuffery(30,0,0,"Materials/1030) Signs"));
    MaterialBuffers.Add(new MaterialBuffery(31,1,0,"Materials/1031) Building03"));
    MaterialBuffers.Add(new MaterialBuffery(32,1,0,"Materials/1032) Building04"));
    MaterialBuffers.Add(new MaterialBuffery(33,1,0,"Materials/1033) Tunnel"));
    MaterialBuffers.Add(new MaterialBuffery(34,1,0,"Materials/1034) Containers"));
    MaterialBuffers.Add(new MaterialBuffery(35,1,0,"Materials/1035) Fences"));
    MaterialBuffers.Add(new MaterialBuffery(36,1,0,"Materials/1036) Water"));
    MaterialBuffers.Add(new MaterialBuffery(37,1,0,"Materials/1037) Rock"));
    MaterialBuffers.Add(new MaterialBuffery(38,1,0,"Materials/1038) Hedge"));
    MaterialBuffers.Add(new MaterialBuffery(39,1,1,"Materials/1039) Sand"));
    MaterialBuffers.Add(new MaterialBuffery(40,1,1,"Materials/1040) Straw"));
    MaterialBuffers.Add(new MaterialBuffery(41,1,0,"Materials/1041) PoliceVan"));
    MaterialBuffers.Add(new MaterialBuffery(42,1,0,"Materials/1042) Wall"));
    MaterialBuffers.Add(new MaterialBuffery(43,1,0,"Materials/1043) Wood"));
    MaterialBuffers.Add(new MaterialBuffery(44,1,0,"Materials/1044) Ads1"));
    MaterialBuffers.Add(new MaterialBuffery(45,1,0,"Materials/1045) House1"));
    MaterialBuffers.Add(new MaterialBuffery(46,1,0,"Materials/1046) House2"));
    MaterialBuffers.Add(new MaterialBuffery(47,1,0,"Materials/1047) House3"));
    MaterialBuffers.Add(new MaterialBuffery(48,1,0,"Materials/1048) Roof1"));
    MaterialBuffers.Add(new MaterialBuffery(49,1,0,"Materials/1049) Garage1"));
    MaterialBuffers.Add(new MaterialBuffery(50,1,0,"Materials/1050) Skyscapers1"));
    MaterialBuffers.Add(new MaterialBuffery(51,1,0,"Materials/1051) Warehouse"));
    MaterialBuffers.Add(new MaterialBuffery(52,1,0,"Materials/1052) Rock"));
    MaterialBuffers.Add(new MaterialBuffery(53,1,0,"Materials/1053) MountainRoad"));
    MaterialBuffers.Add(new MaterialBuffery(54,1,0,"Materials/1054) Tran"));
    MaterialBuffers.Add(new MaterialBuffery(55,1,0,"Materials/1055) Bark"));
    MaterialBuffers.Add(new MaterialBuffery(56,0,0,"Materials/1056) Green"));
    MaterialBuffers.Add(new MaterialBuffery(57,0,0,"Materials/1056) Green"));
    MaterialBuffers.Add(new MaterialBuffery(58,1,0,"Materials/1058) Ind1"));
    MaterialBuffers.Add(new MaterialBuffery(59,0,0,"Materials/1059) Ind2"));
    MaterialBuffers.Add(new MaterialBuffery(60,1,0,"Materials/1060) CityWooden"));
    MaterialBuffers.Add(new MaterialBuffery(61,1,0,"Materials/1061) ParkingPlace"));
    MaterialBuffers.Add(new MaterialBuffery(62,1,0,"Materials/1062) BrickHouse"));
    MaterialBuffers.Add(new MaterialBuffery(63,1,0,"Materials/1063) Square1"));
    MaterialBuffers.Add(new MaterialBuffery(64,1,0,"Materials/1064) Square2"));
    MaterialBuffers.Add(new MaterialBuffery(65,1,0,"Materials/1065) Crossing"));
    MaterialBuffers.Add(new MaterialBuffery(66,0,0,"Materials/1066) Plants"));
    MaterialBuffers.Add(new MaterialBuffery(67,0,0,"Materials/1067) Plants"));
    MaterialBuffers.Add(new MaterialBuffery(68,1,0,"Materials/1068) Highrise"));
    MaterialBuffers.Add(new MaterialBuffery(69,1,0,"Materials/1069) Geto"));
    MaterialBuffers.Add(new MaterialBuffery(70,1,0,"Materials/1070) Warehouse"));
    MaterialBuffers.Add(new MaterialBuffery(71,1,0,"Materials/1071) Parkhouse"));
    MaterialBuffers.Add(new MaterialBuffery(72,1,0,"Materials/1072) Industry"));
    MaterialBuffers.Add(new MaterialBuffery(73,1,0,"Materials/1073) GarageDoor"));
    MaterialBuffers.Add(new MaterialBuffery(74,1,0,"Materials/1074) MetalRoof"));
    MaterialBuffers.Add(new MaterialBuffery(75,1,0,"Materials/1075) Concrete"));
    MaterialBuffers.Add(new MaterialBuffery(76,1,0,"Materials/1076) Bricks"));
    MaterialBuffers.Add(new MaterialBuffery(77,1,0,"Materials/1077) IndProps"));
    MaterialBuffers.Add(new MaterialBuffery(78,1,0,"Materials/1078) Shops"));
    MaterialBuffers.Add(new MaterialBuffery(79,0,0,"Materials/1079) TrafficLights"));
    MaterialBuffers.Add(new MaterialBuffery(80,0,0,"Materials/1080) LightRed"));
    MaterialBuffers.Add(new MaterialBuffery(81,1,0,"Materials/1081) WrongWay"));
    MaterialBuffers.Add(new MaterialBuffery(82,1,0,"Materials/1082) LightGreen"));
    MaterialBuffers.Add(new MaterialBuffery(83,1,0,"Materials/1083) Tende"));
    MaterialBuffers.Add(new MaterialBuffery(84,1,0,"Materials/1084) Logos"));
    MaterialBuffers.Add(new MaterialBuffery(85,1,0,"Materials/1085) Dirt1"));
    MaterialBuffers.Add(new MaterialBuffery(86,1,0,"Materials/1086) Dirt2"));
    MaterialBuffers.Add(new MaterialBuffery(87,1,0,"Materials/1087) Dirt3"));
    MaterialBuffers.Add(new MaterialBuffery(88,1,0,"Materials/1088) Farmland"));
    MaterialBuffers.Add(new MaterialBuffery(89,1,0,"Materials/1089) Flowers"));
    MaterialBuffers.Add(new MaterialBuffery(90,1,0,"Materials/1090) WoodHouse"));
    MaterialBuffers.Add(new MaterialBuffery(91,1,0,"Materials/1091) Stripes1"));
    MaterialBuffers.Add(new MaterialBuffery(92,1,0,"Materials/1092) SkyscapersA"));
    MaterialBuffers.Add(new MaterialBuffery(93,1,0,"Materials/1093) SkyscapersB"));
    MaterialBuffers.Add(new MaterialBuffery(94,1,0,"Materials/1094) SkyscapersC"));
    MaterialBuffers.Add(new MaterialBuffery(95,1,0,"Materials/1095) SkyscapersD"));
    MaterialBuffers.Add(new MaterialBuffery(96,1,0,"Materials/1096) SkyscapersE"));
    MaterialBuffers.Add(new MaterialBuffery(97,1,0,"Materials/1097) SkyscapersF"));
    MaterialBuffers.Add(new MaterialBuffery(98,1,0,"Materials/1098) SkyscapersG"));
    MaterialBuffers.Add(new MaterialBuffery(99,1,0,"Materials/1099) SkyscapersH"));
    MaterialBuffers.Add(new MaterialBuffery(100,1,0,"Materials/1100) WhiteHouse"));
    MaterialBuffers.Add(new MaterialBuffery(101,DX,0,"Materials/1101) RoadElement1"));
    MaterialBuffers.Add(new MaterialBuffery(102,1,0,"Materials/1102) GasStation"));
    MaterialBuffers.Add(new MaterialBuffery(103,1,0,"Materials/1091) Stripes1"));
    MaterialBuffers.Add(new MaterialBuffery(104,1,0,"Materials/1104) FireStation"));
    MaterialBuffers.Add(new MaterialBuffery(105,1,0,"Materials/1105) Windows1"));
    MaterialBuffers.Add(new MaterialBuffery(106,1,0,"Materials/1106) Windows2"));
    MaterialBuffers.Add(new MaterialBuffery(107,1,0,"Materials/1107) Windows3"));
    MaterialBuffers.Add(new MaterialBuffery(108,1,0,"Materials/1108) RolloDoors"));
    MaterialBuffers.Add(new MaterialBuffery(109,1,0,"Materials/1109) Sidewalk"));
    MaterialBuffers.Add(new MaterialBuffery(110,1,0,"Materials/1110) Wall"));
    MaterialBuffers.Add(new MaterialBuffery(111,1,0,"Materials/1111) Road"));
    MaterialBuffers.Add(new MaterialBuffery(112,1,0,"Materials/1112) NY"));
    MaterialBuffers.Add(new MaterialBuffery(113,1,0,"Materials/1113) Sydney"));
    MaterialBuffers.Add(new MaterialBuffery(114,1,0,"Materials/1115) RoadToGrass"));
    MaterialBuffers.Add(new MaterialBuffery(115,1,0,"Materials/1115) RoadToGrass"));
    MaterialBuffers.Add(new MaterialBuffery(116,1,0,"Materials/1116) Grass"));
  }

  /// <summary>
  /// Height of a mapped point: the interpolated corner height plus the cell file's y offset, or -50
  /// when that offset is exactly -1.11f. The corners built in Start and UpdateScene have y=0, so
  /// the result is normally just the file's y.
  /// </summary>
  static float GetHeight(Vector3 P,Vector3 p,int HeightMode,float f0,float f1)
  {
    if (p.y==-1.11f) return -50;
    return P.y+p.y;
  }

  /// <summary>
  /// Returns the point as given, whatever the mode.
  /// </summary>
  static Vector3 TransformCoord(int Mode,Vector3 source)
  { 
    return source;
  }


  /// <summary>
  /// Loads the cell file Cells/CellNNNN once and caches its polys and road points; the number is
  /// padded to four digits, so 37 loads Cells/Cell0037. Cell 0 gets an empty entry without parsing,
  /// so it never draws geometry or adds tracks. For any other number with no such resource,
  /// dataFile is null and dataFile.text throws after the empty entry has already been cached.
  /// </summary>
  private void LoadCellSourceByIndex(int CellIndex)
  {
    if (CellSource[CellIndex]!=null)
    {
      return;
    }

    CellSource[CellIndex]=new SourceObject();
    CellSource[CellIndex].Polys.Clear();
    CellSource[CellIndex].CellTracks.Clear();

    String TextFileName="Cells/Cell"+CellIndex.ToString("0000");
    TextAsset dataFile  = Resources.Load(TextFileName,typeof(TextAsset)) as TextAsset;       
    
    if (CellIndex==0) return;
    System.IO.StringReader Reader = new System.IO.StringReader( dataFile.text );
    IFormatProvider Invariant=System.Globalization.CultureInfo.InvariantCulture;

    using(Reader) 
    {
      String Line;             
      while((Line=Reader.ReadLine()) != null) 
      {
        if (Line!=null)
        {
          // Fields are separated by semicolons. A "poly" line needs 22 fields and a "roadpoint"
          // line 8. Other line types are ignored. Numbers use a dot as the decimal separator.
          string[] entries = Line.Split(';');
          // Fields of a poly line: 1 is the material index, 2 to 13 are the four corners p0 to p3,
          // and 14 to 21 are the four UV pairs. Corner x and z are fractions across the cell that
          // ProcessTile interpolates, and y is a height offset.
          if (entries[0]=="poly")
          {
            CellSource[CellIndex].Polys.Add(new PolySimple(
             int.Parse(entries[1]),
             new Vector3(float.Parse(entries[2],Invariant),float.Parse(entries[3],Invariant),float.Parse(entries[4],Invariant)),
             new Vector3(float.Parse(entries[5],Invariant),float.Parse(entries[6],Invariant),float.Parse(entries[7],Invariant)),
             new Vector3(float.Parse(entries[8],Invariant),float.Parse(entries[9],Invariant),float.Parse(entries[10],Invariant)),
             new Vector3(float.Parse(entries[11],Invariant),float.Parse(entries[12],Invariant),float.Parse(entries[13],Invariant)),
             new Vector2(float.Parse(entries[14],Invariant),float.Parse(entries[15],Invariant)),
             new Vector2(float.Parse(entries[16],Invariant),float.Parse(entries[17],Invariant)),
             new Vector2(float.Parse(entries[18],Invariant),float.Parse(entries[19],Invariant)),
             new Vector2(float.Parse(entries[20],Invariant),float.Parse(entries[21],Invariant)),
             0,1,1,1,1
            ));
          }
          // Fields of a roadpoint line: 1 is the type, 2 to 4 the start point and 5 to 7 the end
          // point, in the same cell-fraction coordinates as poly corners.
          if (entries[0]=="roadpoint")
          {
            CellSource[CellIndex].CellTracks.Add(new RoadPoint(
             int.Parse(entries[1]),
             new Vector3(float.Parse(entries[2],Invariant),float.Parse(entries[3],Invariant),float.Parse(entries[4],Invariant)),
             new Vector3(float.Parse(entries[5],Invariant),float.Parse(entries[6],Invariant),float.Parse(entries[7],Invariant))
            ));
          }
        }
      }
      Reader.Close();
    }
  }

  /// <summary>
  /// Builds one cell's geometry into its cluster's per-material buffers, places marker prefabs, and
  /// adds a mesh collider for collider-flagged materials. It records the tile in ObjectsList and in
  /// the cluster count, both of which DeleteTile undoes. Cell 0 returns before anything is
  /// recorded, so an empty cell stays at Status 1 and is never unloaded.
  /// </summary>
  private void ProcessTile(int CellIndex, int x, int z,int GenerationMode,GameObject parent,string tiletype,Vector3 p0,Vector3 p1,Vector3 p2,Vector3 p3)
  {
    if (CellIndex==0) return;

    ObjectsList.Add(new SceneObject(x,z,0,1,null));

    float f0=1;
    float f1=0;

    int vertexnumber=0;

    // Cluster coordinates come from integer division: cell (12,7) is in cluster (2,1), whose
    // origin CPos is (200,0,100) in world units.
    int cx=x/ClusterSize;
    int cz=z/ClusterSize;
    Clusters[cx,cz].Cells++;
    Frame[x,z]=(int)Time.timeSinceLevelLoad;

    Vector3 CPos=new Vector3(cx*ClusterSize*CellSize,0,cz*ClusterSize*CellSize);

    // -10 matches no material index, which forces a buffer lookup for the first poly.
    int  LastMaterialIndex=-10;
    BuffersToFinalize.Clear();
    MaterialBuffery mb=null;

    for (int i=0;i<CellSource[CellIndex].Polys.Count;i++)
    {
      int MaterialIndex=CellSource[CellIndex].Polys[i].MaterialIndex;
      // The buffer lookup runs only when the material differs from the previous poly's, so a run
      // of same-material polys reuses mb. A cluster gets a new buffer on the first use of a
      // material, and the buffer stays until the cluster empties.
      if (MaterialIndex!=LastMaterialIndex)
      {
        int exists=0;
        for (int j=0;j<Clusters[cx,cz].MaterialBuffers.Count;j++)
        {
          if (Clusters[cx,cz].MaterialBuffers[j].MaterialIndex==MaterialIndex)
          {
            mb=Clusters[cx,cz].MaterialBuffers[j];
            exists=1;
          }
        }

        if (exists==0)
        {
          mb=new MaterialBuffery(MaterialIndex);
          mb.meshverticeslist.Clear();
          mb.MaterialIndex=MaterialIndex;
          Clusters[cx,cz].MaterialBuffers.Add(mb);
        }

        // Each touched buffer is finalized at the end of this call and queued, without duplicates,
        // for a later Apply in UpdateScene.
        BuffersToFinalize.Add(mb);
        mb.Modified=1;

        int found=0;
        for (int b=0;b<BuffersToUpdate.Count;b++)
        if (BuffersToUpdate[b]==mb)
        {
           found=1;
           break;
        }
        if (found==0)
        {
          BuffersToUpdate.Add(mb);
        }
      }
      LastMaterialIndex=MaterialIndex;

      // Bilinear mapping of the file's cell-fraction coordinates onto the four corners: x blends
      // p0 toward p1 and p3 toward p2, then z blends between the two results. For cell (0,0) at
      // rotation 0, a point (0.25, y, 0.5) gives (0,0,5) and (20,0,5), then (10,0,5), so local x
      // runs along world z here.
      float dx00=CellSource[CellIndex].Polys[i].p0.x;
      float dz00=CellSource[CellIndex].Polys[i].p0.z;
      Vector3 VX00=dx00*p1+(1-dx00)*p0;
      Vector3 VX11=dx00*p2+(1-dx00)*p3;
      Vector3 V00=dz00*VX11 +(1-dz00)*VX00;
      V00.y=GetHeight(V00,CellSource[CellIndex].Polys[i].p0,CellSource[CellIndex].Polys[i].Height0,f0,f1);     
      V00=TransformCoord(GenerationMode,V00);

      float dx01=CellSource[CellIndex].Polys[i].p1.x;
      float dz01=CellSource[CellIndex].Polys[i].p1.z;
      Vector3 VX01=dx01*p1+(1-dx01)*p0;
      Vector3 VX10=dx01*p2+(1-dx01)*p3;
      Vector3 V01=dz01*VX10 +(1-dz01)*VX01;
      V01.y=GetHeight(V01,CellSource[CellIndex].Polys[i].p1,CellSource[CellIndex].Polys[i].Height1,f0,f1);
      V01=TransformCoord(GenerationMode,V01);

      float dx10=CellSource[CellIndex].Polys[i].p2.x;
      float dz10=CellSource[CellIndex].Polys[i].p2.z;
      Vector3 VX10a=dx10*p1+(1-dx10)*p0;
      Vector3 VX11a=dx10*p2+(1-dx10)*p3;
      Vector3 V10=dz10*VX11a +(1-dz10)*VX10a;
      V10.y=GetHeight(V10,CellSource[CellIndex].Polys[i].p2,CellSource[CellIndex].Polys[i].Height2,f0,f1);
      V10=TransformCoord(GenerationMode,V10);

      float dx11=CellSource[CellIndex].Polys[i].p3.x;
      float dz11=CellSource[CellIndex].Polys[i].p3.z;
      Vector3 VX01a=dx11*p1+(1-dx11)*p0;
      Vector3 VX10aa=dx11*p2+(1-dx11)*p3;
      Vector3 V11=dz11*VX10aa+(1-dz11)*VX01a;
      V11.y=GetHeight(V11,CellSource[CellIndex].Polys[i].p3,CellSource[CellIndex].Polys[i].Height3,f0,f1);
      V11=TransformCoord(GenerationMode,V11);

      // Material 72 polys are not drawn; they mark where a prefab goes. uv0's second value picks
      // the kind and its first value the variant, compared by exact float equality, so the file
      // must hold values such as 0.1 that parse to the same float as the literal. The prefab sits
      // at the midpoint of corners V00 and V10.
      if (MaterialIndex==72)
      {
       if (CreateObjects==1)
       {

         // Heading in degrees of the edge from V01 to V00 in the XZ plane, negated and then
         // shifted by 90; some prefabs below add another 90.
         float Angle=-Mathf.Atan2(V00.z-V01.z,V00.x-V01.x)*180.0f/Mathf.PI;
         Angle=Angle+90;
         GameObject O=null;

         if (CellSource[CellIndex].Polys[i].uv0[1]==1.0f)
         {
          // Tree prefabs appear only when DoRenderTrees is 1; the other kinds ignore that setting.
          if (DoRenderTrees==1) 
          {
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.0f) O=Instantiate(Resources.Load("Prefabs/baum ld5 mobile"), (V00+V10)*0.5f,Quaternion.Euler(0, 0, 0)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.1f) O=Instantiate(Resources.Load("Prefabs/baum ld6 mobile"), (V00+V10)*0.5f,Quaternion.Euler(0, 0, 0)) as GameObject;
        
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.2f) O=Instantiate(Resources.Load("Prefabs/BeroTree14"), (V00+V10)*0.5f,Quaternion.Euler(0, 0, 0)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.3f) O=Instantiate(Resources.Load("Prefabs/DryTrees"), (V00+V10)*0.5f,Quaternion.Euler(0, 0, 0)) as GameObject;
          }
         }
         else
         if (CellSource[CellIndex].Polys[i].uv0[1]==0.9f)
         {
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.0f) O=Instantiate(Resources.Load("Prefabs/Garbage"), (V00+V10)*0.5f,Quaternion.Euler(0, 0, 0)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.1f) O=Instantiate(Resources.Load("Prefabs/Garbage"), (V00+V10)*0.5f,Quaternion.Euler(0, 0, 0)) as GameObject;
        }
        else
        if (CellSource[CellIndex].Polys[i].uv0[1]==0.8f)
        { 
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.0f) O=Instantiate(Resources.Load("Prefabs/_CarRepair"), (V00+V10)*0.5f+new Vector3(0,0.8f,0),Quaternion.Euler(0, Angle+90, 0)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.1f) O=Instantiate(Resources.Load("Prefabs/_CarRepair"), (V00+V10)*0.5f+new Vector3(0,0.8f,0),Quaternion.Euler(0, Angle+90, 0)) as GameObject;
        }
        else
        if (CellSource[CellIndex].Polys[i].uv0[1]==0.7f)
        {
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.0f) O=Instantiate(Resources.Load("Prefabs/Lamp1"), (V00+V10)*0.5f,Quaternion.Euler(270, 0, Angle)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.1f) O=Instantiate(Resources.Load("Prefabs/Lamp1"), (V00+V10)*0.5f,Quaternion.Euler(0, Angle, 0)) as GameObject;
        }
        else
        if (CellSource[CellIndex].Polys[i].uv0[1]==0.3f)
        {
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.0f) O=Instantiate(Resources.Load("Prefabs/Rock04"), (V00+V10)*0.5f,Quaternion.Euler(270, 0, Angle)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.1f) O=Instantiate(Resources.Load("Prefabs/Rock06"), (V00+V10)*0.5f,Quaternion.Euler(0, Angle, 0)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.2f) O=Instantiate(Resources.Load("Prefabs/Rock02"), (V00+V10)*0.5f,Quaternion.Euler(0, Angle, 0)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.3f) O=Instantiate(Resources.Load("Prefabs/Rock03"), (V00+V10)*0.5f,Quaternion.Euler(0, Angle, 0)) as GameObject;
           if (CellSource[CellIndex].Polys[i].uv0[0]==0.4f) O=Instantiate(Resources.Load("Prefabs/Rock06big"), (V00+V10)*0.5f,Quaternion.Euler(0, Angle, 0)) as GameObject;
        }
        else if (CellSource[CellIndex].Polys[i].uv0[1]==0.2f)
        {
        }
        else
        {
          // Kind 0.2 places nothing, and any other kind is only logged.
          Debug.Log("OBJECT "+CellSource[CellIndex].Polys[i].uv0[0]+" "+CellSource[CellIndex].Polys[i].uv0[1]);
        }

        // Placed objects are tracked with their cell so that UpdateScene destroys them when the
        // cell goes out of range.
        if (O!=null) 
        {
          ObjectsList.Add(new SceneObject(x,z,0,2,O));
        }
       }
      }
      else
      {
        // With grass rendering off, material-67 polys are skipped entirely, after their buffer has
        // already been marked for finalizing.
        if (MaterialIndex==67)
        if (DoRenderGrass==0) continue;

      { 
          // One (x,z) cell tag per vertex added below, six per quad, keeping xlist and zlist in
          // step with meshverticeslist.
          mb.xlist.Add(x);
          mb.zlist.Add(z);
          mb.xlist.Add(x);
          mb.zlist.Add(z);
          mb.xlist.Add(x);
          mb.zlist.Add(z);
          mb.xlist.Add(x);
          mb.zlist.Add(z);
          mb.xlist.Add(x);
          mb.zlist.Add(z);
          mb.xlist.Add(x);
          mb.zlist.Add(z);

        // The quad is split into two triangles along the V00–V10 diagonal, (V00, V01, V10) and
        // (V00, V10, V11), with the UVs added in the same order.
        mb.meshverticeslist.Add(V00);
        mb.meshverticeslist.Add(V01);
        mb.meshverticeslist.Add(V10);
        mb.meshverticeslist.Add(V00);
        mb.meshverticeslist.Add(V10);
        mb.meshverticeslist.Add(V11);

        mb.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv0);
        mb.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv1);
        mb.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv2);
        mb.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv0);
        mb.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv2);
        mb.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv3);

        // Static per-material counter; each quad adds two triangles.
        MaterialBuffery.PolyCount[MaterialIndex]+=2;

        // Collider quads share four vertices instead of six. The vertices are stored relative to
        // the cluster origin because the collider object is placed at CPos. Quad n uses indices 4n
        // to 4n+3, so the third collider quad uses 8, 9, 10 and 8, 10, 11.
        if (MaterialBuffery.MakeColliders[MaterialIndex]==1)
        {
          vectorlist.Add(V00-CPos);
          vectorlist.Add(V01-CPos);
          vectorlist.Add(V10-CPos);
          vectorlist.Add(V11-CPos);

          triangleslist.Add(vertexnumber*4);
          triangleslist.Add(vertexnumber*4+1);
          triangleslist.Add(vertexnumber*4+2);
          triangleslist.Add(vertexnumber*4);
          triangleslist.Add(vertexnumber*4+2);
          triangleslist.Add(vertexnumber*4+3);
          vertexnumber++;
        }
     }
    }
   }


   // Creates one collider object for each tile that has collider polys. It is named after the
   // cell, placed at the cluster origin, marked static and tracked in ObjectsList, so UpdateScene
   // destroys it with the tile.
   if (vertexnumber>0)
   {
     GameObject C=new GameObject("Collider_"+x.ToString()+"_"+z.ToString());
     C.transform.position=CPos;
     C.transform.parent=parent.transform;

     C.transform.parent=null;
     C.isStatic=true;
     MeshCollider mC=C.AddComponent<MeshCollider>();
     Mesh mesh=new Mesh();
     mesh.vertices=vectorlist.ToArray();
     mesh.triangles=triangleslist.ToArray();
     mC.sharedMesh=mesh;
     ObjectsList.Add(new SceneObject(x,z,0,2,C));
   }


   // The scratch lists must be empty for the next tile, because its collider indices start again
   // at 0.
   vectorlist.Clear();
   triangleslist.Clear();

   // Finalizes each touched buffer with this cell and cluster; the buffer's Apply comes later,
   // from BuffersToUpdate.
   for (int b=0;b<BuffersToFinalize.Count;b++)
   {
     BuffersToFinalize[b].Finalize(parent,Vector3.zero,x,z,cx,cz);
   }
  }

  /// <summary>
  /// Unloads one tile's bookkeeping: the cluster count drops, and Status and Frame reset so
  /// UpdateScene can queue the cell again. When the cluster's count reaches zero, each buffer's
  /// object is destroyed and removed from BuffersToUpdate, and the cluster's list is cleared, so
  /// the next tile there creates fresh buffers. Otherwise each buffer removes this cell's
  /// triangles, and buffers that report removals are queued for Apply.
  /// </summary>
  void DeleteTile(int x, int z)
  {
    int cx=x/ClusterSize;
    int cz=z/ClusterSize;

    MaterialBuffery mbcomp=null;

    Clusters[cx,cz].Cells--;
    Status[x,z]=0;
    Frame[x,z]=0;

    if (Clusters[cx,cz].Cells<=0)
    {
      for (int i=0;i<Clusters[cx,cz].MaterialBuffers.Count;i++)
      {
        UnityEngine.Object.DestroyObject(Clusters[cx,cz].MaterialBuffers[i].gameObject); 
        Clusters[cx,cz].MaterialBuffers[i].gameObject=null;
        Clusters[cx,cz].MaterialBuffers[i].meshFilter=null;
        for (int b=0;b<BuffersToUpdate.Count;b++)
        if (BuffersToUpdate[b]==Clusters[cx,cz].MaterialBuffers[i])
        {
          BuffersToUpdate.RemoveAt(b);
          if (b>0) b--;
        }
      }
      Clusters[cx,cz].MaterialBuffers.Clear();
      return;
    }

    for (int m=0;m<Clusters[cx,cz].MaterialBuffers.Count;m++)
    {
       mbcomp=Clusters[cx,cz].MaterialBuffers[m];
      if (mbcomp.DeleteTrianglesInCell(x,z)>0)
      {
        int found=0;
        for (int b=0;b<BuffersToUpdate.Count;b++)
        if (BuffersToUpdate[b]==mbcomp)
        {
           found=1;
           break;
        }
        if (found==0)
        {
          BuffersToUpdate.Add(mbcomp);
        }
      }
    }
  }

  /// <summary>
  /// Per-frame streaming, in order: toggle the map, queue newly in-range cells, unload out-of-range
  /// entries, apply at most one pending buffer, and build a few queued tiles. mod counts cells
  /// queued and entries unloaded this frame. A buffer Apply waits for a frame where mod is 0,
  /// unless more than 10 buffers are pending.
  /// </summary>
  private void UpdateScene()
  {
    if (Loaded==0) return;
    // Each call appends a dot to the current GraphString slot; the letters added below record what
    // happened during the frame.
    GraphString[GraphValueCount+1]+=".\n";

    int mod=0;

    DateTime stamp1 = DateTime.Now;
    Vector3 CP=MainCamera.transform.position;
    // The cast truncates toward zero: a camera at x=65 lies in cell 3, and any x strictly between
    // -20 and 20 gives cell 0.
    CellX=(int)(CP.x/CellSize);
    CellZ=(int)(CP.z/CellSize);

    if (Input.GetKeyDown(KeyCode.M))
    {
      if (ShowMap==true) ShowMap=false;
      else ShowMap=true;
    }

       // Scans the square of cells within Range of the camera cell and keeps those whose centre
       // lies within a Manhattan distance of Range*CellSize, a diamond of radius 160 units at the
       // defaults. Only cells with Status 0 are queued, so each cell is queued once until
       // DeleteTile resets it.
       for (int X=CellX-Range;X<=CellX+Range;X++)
    for (int Z=CellZ-Range;Z<=CellZ+Range;Z++)
    {
      if (X<0) continue;
      if (Z<0) continue;
      if (X>=SizeX) continue;
      if (Z>=SizeY) continue;

      // Cell centre in world units; for example, cell 3 gives 70.
      float dx=CellSize*X+CellSize*0.5f;
      float dz=CellSize*Z+CellSize*0.5f;
      float d1x=MainCamera.transform.position.x;
      float d1z=MainCamera.transform.position.z;

      float a1=Mathf.Abs(dx-d1x);
      float b1=Mathf.Abs(dz-d1z);
      float R=a1+b1;
      if (R>(Range)*CellSize)
      {
        continue;
      }

      if (Status[X,Z]==0)
      {
        CellsToAdd.Add(new SceneObject(X,Z,null));
        mod++;
        Status[X,Z]=1;
        continue;
      }
    }

    // Unloads entries whose cell corner (x*CellSize, z*CellSize) is farther than
    // (Range+1)*CellSize, Manhattan, from the camera. The extra cell of margin keeps just-loaded
    // cells from being dropped: a cell centre within 160 puts its corner within 180, which is the
    // unload threshold at Range 8.
    for (int i=0;i<ObjectsList.Count;i++)
    {
      float dx=ObjectsList[i].x*CellSize;
      float dz=ObjectsList[i].z*CellSize;
      float d1x=MainCamera.transform.position.x;
      float d1z=MainCamera.transform.position.z;

      float dxx=Mathf.Abs(dx-d1x);
      float dzz=Mathf.Abs(dz-d1z);

      float d=dxx+dzz;
      if (d>(Range+1)*CellSize)
      {
            // Entries with status 1 are tile markers and go through DeleteTile; entries with
            // status 2 own a GameObject, which is destroyed.
            if (ObjectsList[i].status==1)
            {
            GraphString[GraphValueCount+1]+="-\n";
            DeleteTile(ObjectsList[i].x,ObjectsList[i].z);
            }
            if (ObjectsList[i].status==2)
            {
            if (ObjectsList[i].gameObject==null)
            {
              Debug.LogError("Handle to object is null");
            }
            UnityEngine.Object.DestroyObject(ObjectsList[i].gameObject); 
            GraphString[GraphValueCount+1]+="D\n";
            }
            ObjectsList.RemoveAt(i);
            if (i>0) i--;

        mod++;
      }
    }

    if (mod==0 || BuffersToUpdate.Count>10)
    {
      // Picks the first buffer whose Position projects inside the screen in front of the camera
      // (z>0), or else the first in the list, so visible clusters update first.
      int goodone=-1;
      if (BuffersToUpdate.Count>10)
      {
        GraphString[GraphValueCount+1]+="F\n";
      }
      for (int i=0;i<BuffersToUpdate.Count;i++)
      {
	    Vector3 ScreenPoint = Camera.main.WorldToScreenPoint(BuffersToUpdate[i].Position);
	    BuffersToUpdate[i].screenPoint=ScreenPoint; 
	    if (ScreenPoint.x>0)
	    if (ScreenPoint.y>0)
	    if (ScreenPoint.x<Screen.width)
	    if (ScreenPoint.y<Screen.height)
	    if (ScreenPoint.z>0)
	    {
	      goodone=i;
	      break;
	    }
      }
      if (BuffersToUpdate.Count>0)
      if (goodone==-1)
      {
        goodone=0;
      }
      if (BuffersToUpdate.Count>0)
      if (goodone!=-1)
      {
        BuffersToUpdate[goodone].Apply();
        BuffersToUpdate.RemoveAt(goodone);
        GraphString[GraphValueCount+1]+="A\n";
      }
    }

    if (CellsToAdd.Count>0)
    {
      // Tiles built per frame grow with the backlog: 1 while 16 or fewer are queued, 2 above 16, 3
      // above 32 and 4 above 50. The first three frames use 500 to build the initial view in one
      // go.
      int steps=1;
      if (CellsToAdd.Count> 8)  steps=1;
      if (CellsToAdd.Count>16)  steps=2;
      if (CellsToAdd.Count>32)  steps=3;
      if (CellsToAdd.Count>50)  steps=4;
if (Frames<3) steps=500;

      for (int i=0;i<steps;i++)
      {
        int X=CellsToAdd[0].x;
        int Z=CellsToAdd[0].z;
        // Uses the same corner order and rotation shift as the road pass in Start, so a cell's
        // geometry and its road points line up. A rotation outside 0..3 builds nothing but still
        // removes the entry from the queue.
        Vector3 V0=new Vector3((CellSize*X),0,CellSize*Z);
        Vector3 V1=new Vector3((CellSize*X),0,CellSize*Z+CellSize);
        Vector3 V2=new Vector3(CellSize*X+CellSize,0,CellSize*Z+CellSize);
        Vector3 V3=new Vector3(CellSize*X+CellSize,0,CellSize*Z);
        if (Rot[X,Z]==0)
        {
          ProcessTile(Cells[X,Z],X,Z,0,Scene,"none",V0,V1,V2,V3);
        }
        else
        if (Rot[X,Z]==1)
        {
          ProcessTile(Cells[X,Z],X,Z,0,Scene,"none",V3,V0,V1,V2);
        }
        else
        if (Rot[X,Z]==2)
        {
          ProcessTile(Cells[X,Z],X,Z,0,Scene,"none",V2,V3,V0,V1);
        }
        else
        if (Rot[X,Z]==3)
        {
          ProcessTile(Cells[X,Z],X,Z,0,Scene,"none",V1,V2,V3,V0);
        }

        CellsToAdd.RemoveAt(0);
        GraphString[GraphValueCount+1]+="+\n";

        // Stops early when the queue runs out before steps is used up.
        if (CellsToAdd.Count==0) break;
      }
    }

    DateTime stamp2 = DateTime.Now;
    TimeSpan t= stamp2 - stamp1;

    // UpdateDuration is updated only on frames that queued or unloaded something.
    if (mod>0)
    {
      UpdateDuration=(int)(t.TotalMilliseconds);
      GraphString[GraphValueCount+1]+="M\n";
    }
  }

  /// <summary>
  /// Draws the debug text, the full map or the minimap. The cell total sums the Clusters counts
  /// over SizeX/ClusterSize by SizeY/ClusterSize entries.
  /// </summary>
  private void OnGUI()
  {
    int cells=0;
    for (int x=0;x<SizeX/ClusterSize;x++)
    for (int y=0;y<SizeY/ClusterSize;y++)
    {
      cells=cells+Clusters[x,y].Cells;
    }

    if (DebugMode==1)
    {
      GUI.Label(new Rect(0f,220f,600,20),"CellsToAdd="+CellsToAdd.Count+" BuffersToUpdate="+BuffersToUpdate.Count+" ObjectsList="+ObjectsList.Count+" Cells="+cells);
      // Indexes the grid with the camera cell, so it expects the camera to be inside the grid.
      GUI.Label(new Rect(0f,245f,600,20),"X="+CellX+" Z="+CellZ+" Grid="+grid[CellX,CellZ]+" Cell="+Cells[CellX,CellZ]+" Rot="+Rot[CellX,CellZ]+" Text="+Text[CellX,CellZ]);
    }

    if (ShowMap==true)
    {
      GUI.DrawTextureWithTexCoords(new Rect(0.0f,0.0f,Screen.height,Screen.height), image, new Rect(0.0f,0.0f,1.0f,1.0f));
      // Maps the camera cell to a pixel on the Screen.height square. z is flipped because GUI y
      // grows downward while texture rows grow upward. With a height of 720 and 128 cells, cell
      // (64,32) lands at (360, 540).
      int crx=Screen.height*CellX/SizeX;
      int crz=Screen.height-Screen.height*CellZ/SizeY;
      // A black x one pixel off, under a yellow x, gives the marker a shadow.
      GUI.color=Color.black;
      GUI.Label(new Rect(crx-4,crz-13,20,20),"x");
      GUI.color=Color.yellow;
      GUI.Label(new Rect(crx-3,crz-12,20,20),"x");
      return;
    }

    if (DebugMode==0 )
    if (ShowMiniMap==true)
    {
      // The minimap shows a 40-cell window, KX cells on each side of the camera, as texture
      // coordinates. x runs from (CellX-20)/width to (CellX+20)/width, and dd3 and dd4 reduce to
      // (CellZ-20)/height and (CellZ+20)/height. At CellX 64 on 128 cells, x runs from 0.34375 to
      // 0.65625.
      int KX=20;

      float dd1=(CellX-KX)/(float)(image.width);
      float dd2=(CellX+KX)/(float)(image.width);
      float dd3=1-((float)(image.height-(CellZ-KX))/image.height);
      float dd4=1-((float)(image.height-(CellZ+KX))/image.height);
      GUI.color=Color.white;
      // The minimap side is a quarter of the screen height, or a fifth with SteeringControl 3. It
      // sits a quarter of the height down the left edge, and the marker is drawn at its centre,
      // where the camera cell is.
      float width=Screen.height*0.25f;
      if (SteeringControl==3)
      {
        width=Screen.height*0.2f;
      }
      GUI.DrawTextureWithTexCoords(new Rect(0.0f,Screen.height*0.25f,width,width), image, new Rect(dd1,dd3,dd2-dd1,dd4-dd3));
      GUI.color=Color.black;
      GUI.Label(new Rect(width/2-1,Screen.height*0.25f+width/2-12,20,20),"x");
      GUI.color=Color.black;
      GUI.Label(new Rect(width/2+1,Screen.height*0.25f+width/2-12,20,20),"x");
      GUI.color=Color.yellow;
      GUI.Label(new Rect(width/2,Screen.height*0.25f+width/2-12,20,20),"x");
    }
  }

  /// <summary>
  /// Streams the scene, then logs frames slower than 15 ms once 10 s have passed since level load.
  /// Each logged frame moves to the next GraphValues slot, zeroes it, and resets the next
  /// GraphString slot that UpdateScene appends to.
  /// </summary>
  void Update()
  {
    UpdateScene();
    Frames++;
    // Frame duration in whole milliseconds; a deltaTime of 0.0207 s gives 20.
    int duration=(int)(1000*(Time.deltaTime));
    if (duration>15)
    if (Time.timeSinceLevelLoad>10)
    {
      GraphValues[GraphValueCount].x=duration;
      GraphValueCount++;
      GraphValues[GraphValueCount].x=0;
      // The counter wraps at 80. GraphValues is written at index 80 before the wrap and
      // GraphString at GraphValueCount+1, so both arrays hold 81 entries.
      if (GraphValueCount>=80)
      {
        GraphValueCount=0;
      }
        GraphString[GraphValueCount+1]="\n";

    }
  }

  /// <summary>
  /// Converts a cell's road points to world segments with the same bilinear corner mapping as
  /// ProcessTile and appends them to the static WorldTracks. The cell must already be cached by
  /// LoadCellSourceByIndex; otherwise CellSource[CellIndex] is null and this throws. Each segment
  /// is also drawn as a red debug line that lasts 60 seconds.
  /// </summary>
  private  void ProcessRoad(int CellIndex, int x, int z,int GenerationMode,Vector3 p0,Vector3 p1,Vector3 p2,Vector3 p3)
  {
    float f0=1;
    float f1=0;

    for (int i=0;i<CellSource[CellIndex].CellTracks.Count;i++)
    {
      float dx00=CellSource[CellIndex].CellTracks[i].p0.x;
      float dz00=CellSource[CellIndex].CellTracks[i].p0.z;
      Vector3 VX00=dx00*p1+(1-dx00)*p0;
      Vector3 VX11=dx00*p2+(1-dx00)*p3;
      Vector3 V00=dz00*VX11 +(1-dz00)*VX00;
      V00.y=GetHeight(V00,CellSource[CellIndex].CellTracks[i].p0,0,f0,f1);
      V00=TransformCoord(GenerationMode,V00);

      float dx01=CellSource[CellIndex].CellTracks[i].p1.x;
      float dz01=CellSource[CellIndex].CellTracks[i].p1.z;
      Vector3 VX01=dx01*p1+(1-dx01)*p0;
      Vector3 VX10=dx01*p2+(1-dx01)*p3;
      Vector3 V01=dz01*VX10 +(1-dz01)*VX01;
      V01.y=GetHeight(V01,CellSource[CellIndex].CellTracks[i].p1,0,f0,f1);
      V01=TransformCoord(GenerationMode,V01);

      WorldTracks.Add(new RoadPoint(CellSource[CellIndex].CellTracks[i].Type,V00,V01));
      Debug.DrawLine(V00,V01, Color.red,60f,false);
    }
  }
};
