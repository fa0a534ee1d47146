/*
 * Runs the town scripts through TownFixture and the stub frame loop, one xunit fact per job:
 * generating from a painted template, loading the cache, parsing cell files, building roads,
 * streaming tiles in and out, the full map and minimap, debug text and frame timing. Each test
 * makes its own fixture in a using block and prepares cell files, cache records or a template. It
 * then places the camera with Look, starts with a LoadWorldFromCache mode and runs frames. The
 * assertions read the generator's arrays, meshes, scene objects found by name, the last frame's
 * GUI record and the captured log.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each job of the town scripts, run through the engine's frame loop.
/// </summary>
public class JobTests
{
  [Fact]
  public void GeneratesTheTownFromTheTemplateAndWritesTheCache()
  {
    using TownFixture town=new TownFixture();
    town.ShippedCells();
    // The assertions expect the crossing of the two grey strips at (10,10) to become cell 8017 and
    // their ends 8013, with the end at (10,15) turned to rotation 3, while unpainted (40,40) stays
    // 0.
    town.Paint(195,195,195,5,10,15,10);
    town.Paint(195,195,195,10,5,10,15);
    town.Start(0);

    WorldGenerator g=town.Generator;
    Assert.Equal((8017,0),(g.Cells[10,10],g.Rot[10,10]));
    Assert.Equal((8013,0),(g.Cells[5,10],g.Rot[5,10]));
    Assert.Equal((8013,3),(g.Cells[10,15],g.Rot[10,15]));
    Assert.Equal(0,g.Cells[40,40]);
    Assert.Equal(Color.gray,g.image.GetPixel(10,10));
    string[] cache=File.ReadAllLines(town.CachePath);
    // Two size lines, then three lines per cell of the 128 by 128 grid: 2+3*16384=49154.
    Assert.Equal(2+3*128*128,cache.Length);
    Assert.Equal(new[] { "128","128" },cache[..2]);
    // Cell (10,10) is record 10*128+10=1290, so its grid, cell and rotation lines start at
    // 2+3*1290=3872.
    int at=2+3*(10*128+10);
    Assert.Equal(new[] { "1","8017","0" },cache[at..(at+3)]);
    Assert.Contains("World creation done",town.Log.ToString());
  }

  [Fact]
  public void LoadsTheTownAndItsMapFromTheCache()
  {
    using TownFixture town=new TownFixture();
    town.Cell(8010,TownFixture.Quad(0),TownFixture.Road);
    // Each tuple reads x, z, grid, cell, rotation, as the assertion on (4,4) shows; (1,4) has grid
    // 1 but cell 0.
    town.Cache((4,4,1,8010,1),(5,5,130,0,0),(6,6,60,0,0),(7,7,999,0,0),(1,4,1,0,0));
    town.Start(1);

    WorldGenerator g=town.Generator;
    Assert.Equal((1,8010,1),(g.grid[4,4],g.Cells[4,4],g.Rot[4,4]));
    Assert.Equal(Color.gray,g.image.GetPixel(4,4));
    Assert.Equal(Color.yellow,g.image.GetPixel(5,5));
    Assert.Equal(new Color(176/255f,64/255f,0),g.image.GetPixel(6,6));
    Assert.Equal(Color.black,g.image.GetPixel(7,7));
    // (8,8) has no record and (1,4) no cell, and both stay transparent.
    Assert.Equal(Color.clear,g.image.GetPixel(8,8));
    Assert.Equal(Color.clear,g.image.GetPixel(1,4));
  }

  [Fact]
  public void StartsAnEmptyWorldWithoutGeneratingOrLoading()
  {
    using TownFixture town=new TownFixture();
    town.Look(10.5f,10.5f);
    town.Start(2);
    town.Frames(3);

    Assert.Contains("World creation done",town.Log.ToString());
    Assert.All(town.Generator.Cells.Cast<int>(),c => Assert.Equal(0,c));
    Assert.Empty(town.Generator.ObjectsList);
    Assert.Empty(town.Roads.PointsFrom);
  }

  [Fact]
  public void ParsesPolyAndRoadpointLinesOfACellFile()
  {
    using TownFixture town=new TownFixture();
    CultureInfo comma=(CultureInfo)CultureInfo.InvariantCulture.Clone();
    comma.NumberFormat.NumberDecimalSeparator=",";
    comma.NumberFormat.NumberGroupSeparator=".";
    // With a comma as decimal separator, the cell file's dotted numbers such as 0.25 must still
    // read as a quarter.
    CultureInfo.CurrentCulture=comma;
    town.Cell(1234,"poly;5;0;0.25;0;0;0;1;1;0;1;1;0;0;0.5;0.75;0;1;1;1;1;0","light;1;2;3","roadpoint;2;0.5;0;0;0.5;0;1");
    town.Cache((3,3,1,1234,0));
    town.Start(1);

    SourceObject source=WorldGenerator.CellSource[1234];
    PolySimple poly=Assert.Single(source.Polys);
    Assert.Equal(5,poly.MaterialIndex);
    // The poly line is material 5, four points, then four uvs: p0 (0,0.25,0), p3 (1,0,0), uv0
    // (0.5,0.75).
    Assert.Equal(new Vector3(0,0.25f,0),poly.p0);
    Assert.Equal(new Vector3(1,0,0),poly.p3);
    Assert.Equal(new Vector2(0.5f,0.75f),poly.uv0);
    RoadPoint road=Assert.Single(source.CellTracks);
    Assert.Equal(2,road.Type);
    Assert.Equal(new Vector3(0.5f,0,0),road.p0);
    Assert.Equal(new Vector3(0.5f,0,1),road.p1);
  }

  [Fact]
  public void HandsTheTurnedRoadPointsToTheRoadManager()
  {
    using TownFixture town=new TownFixture();
    town.Cell(8010,TownFixture.Quad(0),TownFixture.Road);
    // Cell (3,4) spans x 60..80 and z 80..100 at 20 units a cell, so its turned segment runs
    // through the cell's middle, from (70,0,80) to (70,0,100), and the next cell continues it to
    // (70,0,120).
    town.Cache((3,4,1,8010,1),(3,5,1,8010,1));
    town.Start(1);

    string log=town.Log.ToString();
    Assert.Contains("Total roadpoints in the world: 2",log);
    Assert.Equal(new[] { new Vector3(70,0,80),new Vector3(70,0,100) },town.Roads.PointsFrom);
    Assert.Equal(new[] { new Vector3(70,0,100),new Vector3(70,0,120) },town.Roads.PointsTo);
    Assert.Equal(new[] { 1,1 },town.Roads.PointsType);
    // Only segment 0's end meets segment 1's start, which gives the one link.
    Assert.Contains("Road network: 2 segments, 1 links",log);
    Assert.Contains("Traffic: 2 road segments",log);
  }

  [Fact]
  public void StreamsInTheTilesInsideTheRangeDiamond()
  {
    using TownFixture town=new TownFixture();
    PlayerPrefs.SetInt("RenderRange",1);
    town.Cell(1001,TownFixture.Quad(0));
    town.Cell(1002,TownFixture.Quad(5));
    town.Cache((10,10,1,1001,0),(10,11,1,1002,0),(11,11,1,1001,0));
    town.Look(10.5f,10.5f);
    // With RenderRange 1 and the camera on (10,10), the diamond takes (10,10) and (10,11) but not
    // (11,11), whose distance is 1+1=2.
    town.Start(1);
    town.Frames(3);

    Cluster cluster=town.Generator.Clusters[2,2];
    Assert.Equal(2,cluster.Cells);
    Mesh ground=cluster.MaterialBuffers.Single(b => b.MaterialIndex==0).meshFilter.mesh;
    // Six indices are one quad, from cell 1001, whose corner lies at 10*20=200 on both axes; the
    // material 5 quad goes to its own buffer and makes no collider.
    Assert.Equal(6,ground.triangles.Length);
    Assert.Equal(new Vector3(200,0,200),ground.vertices[0]);
    Mesh vegetation=cluster.MaterialBuffers.Single(b => b.MaterialIndex==5).meshFilter.mesh;
    Assert.Equal(new Vector3(200,0,220),vegetation.vertices[0]);
    Assert.NotNull(GameObject.Find("Collider_10_10"));
    Assert.Null(GameObject.Find("Collider_10_11"));
  }

  [Fact]
  public void StreamsOutTheTilesBeyondTheRangeAndBackIn()
  {
    using TownFixture town=new TownFixture();
    PlayerPrefs.SetInt("RenderRange",2);
    town.Prefab("Garbage");
    town.Cell(1001,TownFixture.Quad(0));
    town.Cell(1003,TownFixture.Quad(0),TownFixture.Quad(72,0,0.9f));
    town.Cache((10,10,1,1003,0),(13,10,1,1001,0),(15,10,1,1001,0));
    // From (11,10), RenderRange 2 reaches (10,10) and (13,10), at distances 1 and 2, but not
    // (15,10) at 4, so the shared material 0 buffer holds two quads, 12 indices.
    town.Look(11.5f,10.5f);
    town.Start(1);
    town.Frames(6);
    MaterialBuffery shared=town.Generator.Clusters[2,2].MaterialBuffers.Single(b => b.MaterialIndex==0);
    Assert.Equal(12,shared.meshFilter.mesh.triangles.Length);
    Assert.NotNull(GameObject.Find("Garbage(Clone)"));

    // From (14,10), (10,10) lies 4 away and goes with its Garbage clone and collider, leaving only
    // (13,10), whose corner is 13*20=260.
    town.Look(14.5f,10.5f);
    town.Frames(8);
    Assert.Equal(6,shared.meshFilter.mesh.triangles.Length);
    Assert.Equal(new Vector3(260,0,200),shared.meshFilter.mesh.vertices[0]);
    Assert.Null(GameObject.Find("Garbage(Clone)"));
    Assert.Null(GameObject.Find("Collider_10_10"));
    Assert.NotNull(GameObject.Find("Collider_13_10"));

    string meshName=shared.gameObject.name;
    // At (30,10) every tile is out of range, so the cluster's buffers and mesh objects go; coming
    // back rebuilds them.
    town.Look(30.5f,10.5f);
    town.Frames(8);
    Assert.Empty(town.Generator.Clusters[2,2].MaterialBuffers);
    Assert.Null(GameObject.Find(meshName));

    town.Look(11.5f,10.5f);
    town.Frames(16);
    shared=town.Generator.Clusters[2,2].MaterialBuffers.Single(b => b.MaterialIndex==0);
    Assert.Equal(12,shared.meshFilter.mesh.triangles.Length);
    Assert.NotNull(GameObject.Find("Garbage(Clone)"));
  }

  [Fact]
  public void KeyMTogglesTheFullMapWithTheMarker()
  {
    using TownFixture town=new TownFixture();
    town.Cache();
    town.Look(32.5f,64.5f);
    town.Start(1);
    EngineLoop.PressKey(KeyCode.M);
    town.Frames(2);

    GUIDrawing map=GUI.Drawn[0];
    Assert.Same(town.Generator.image,map.image);
    // The full map is a square the height of the 720-pixel screen and shows the whole texture.
    Assert.Equal(new Rect(0,0,720,720),map.position);
    Assert.Equal(new Rect(0,0,1,1),map.texCoords);
    Assert.Equal((new Rect(177,348,20,20),Color.yellow,"x"),(GUI.Drawn[2].position,GUI.Drawn[2].color,GUI.Drawn[2].text));

    EngineLoop.PressKey(KeyCode.M);
    town.Frames(1);
    Assert.NotEqual(new Rect(0,0,1,1),GUI.Drawn[0].texCoords);
  }

  [Fact]
  public void DrawsTheMinimapAroundThePlayer()
  {
    using TownFixture town=new TownFixture();
    town.Cache();
    town.Look(30.5f,40.5f);
    town.Start(1);

    GUIDrawing map=GUI.Drawn[0];
    Assert.Same(town.Generator.image,map.image);
    Assert.Equal(new Rect(0,180,180,180),map.position);
    // The minimap shows 40 of the 128 cells each way, centred on cell (30,40): 30-20=10 and
    // 40-20=20.
    Assert.Equal(new Rect(10/128f,20/128f,40/128f,40/128f),map.texCoords);
    Assert.Equal((new Rect(90,258,20,20),Color.yellow,"x"),(GUI.Drawn[3].position,GUI.Drawn[3].color,GUI.Drawn[3].text));
  }

  [Fact]
  public void DebugModeShowsTheCountersAndTheCellUnderTheCamera()
  {
    using TownFixture town=new TownFixture();
    town.Generator.DebugMode=1;
    town.Cell(1001,TownFixture.Quad(0));
    town.Cache((10,10,1,1001,2));
    town.Look(10.5f,10.5f);
    town.Start(1);
    town.Frames(3);

    // The counters line first, then the cell under the camera with rotation 2 from the cache.
    Assert.Equal(new[] { "CellsToAdd=0 BuffersToUpdate=0 ObjectsList=2 Cells=1","X=10 Z=10 Grid=1 Cell=1001 Rot=2 Text=" },GUI.Drawn.Select(d => d.text));
  }

  [Fact]
  public void RecordsSlowFramesInARingOf80AndGoesOnStreaming()
  {
    using TownFixture town=new TownFixture();
    town.Cell(1001,TownFixture.Quad(0));
    town.Cache((40,10,1,1001,0));
    town.Look(10.5f,10.5f);
    town.Generator.LoadWorldFromCache=1;
    // An 11-second first frame, then 85 frames of 0.02 s, which the assertions expect stored as
    // 20.
    town.Frames(1,11f);
    town.Frames(85,0.02f);

    WorldGenerator g=town.Generator;
    Assert.Equal(6,g.GraphValueCount);
    Assert.Equal(20,g.GraphValues[5].x);
    Assert.Equal(0,g.GraphValues[6].x);
    town.Look(40.5f,10.5f);
    town.Frames(20,0.02f);
    // The far cell (40,10) still streams in once the camera is over it, with no error output.
    Assert.NotNull(GameObject.Find("Collider_40_10"));
    Assert.Equal("",town.Errors.ToString());
  }
}
