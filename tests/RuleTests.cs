/*
 * These tests build a town through TownFixture and check what the generator produces: grid codes,
 * cell ids, rotations, text, spawned objects, log output and uploaded meshes. Some tests generate
 * the town from rectangles painted on the 128 x 128 template, using Start(0). Others write cell
 * files and a map cache, place the camera and then load with Start(1). Each test disposes its
 * fixture, which restores the console, the current directory and the culture.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The generation rules, the props and the branches that the jobs rest on.
/// </summary>
public class RuleTests
{
  /// <summary>
  /// Each tuple is an inclusive rectangle in one colour, and later rectangles overwrite earlier
  /// pixels. The shipped cells are copied first so every generated tile id has a cell file.
  /// </summary>
  static TownFixture Generate(params (int r,int g,int b,int x0,int y0,int x1,int y1)[] paint)
  {
    TownFixture town=new TownFixture();
    town.ShippedCells();
    foreach (var p in paint)
    {
      town.Paint(p.r,p.g,p.b,p.x0,p.y0,p.x1,p.y1);
    }
    town.Start(0);
    return town;
  }

  [Fact]
  public void TemplateColoursBecomeGridCodes()
  {
    (int r,int g,int b,int code)[] colours=
    {
      (195,195,195,1),(255,128,0,131),(237,28,36,60),(0,255,0,7),(239,228,176,14),(0,0,255,140),
      (244,117,123,149),(163,73,164,80),(255,174,201,85),(0,162,232,87),(127,127,127,90),
      (34,177,76,92),(167,152,216,110),(96,126,24,150),(219,250,5,152),(97,82,156,153),
      (100,118,123,160),(234,210,130,170),(63,39,27,171),(11,55,24,172),(0,0,0,179),(1,2,3,0)
    };
    using TownFixture town=Generate(colours.Select((c,i) => (c.r,c.g,c.b,10+5*i,20,10+5*i,20)).ToArray());

    // Colour i sits alone at pixel (10+5*i, 20). For example, the orange entry i=1 lands at
    // (15,20) and must read 131, and the unlisted colour (1,2,3) must read 0.
    Assert.Equal(colours.Select(c => c.code),colours.Select((c,i) => town.Generator.grid[10+5*i,20]));
  }

  [Fact]
  public void StripCornerAndPavementEdgePasses()
  {
    using TownFixture town=Generate(
      (195,195,195,30,30,30,40),(237,28,36,31,35,31,35),
      (195,195,195,30,50,40,50),(195,195,195,30,51,30,60),(237,28,36,31,51,31,51),
      (255,128,0,60,60,62,62),(0,255,0,80,20,84,24),(0,255,0,85,22,90,22),
      (195,195,195,125,100,125,100),(237,28,36,126,100,126,100),(195,195,195,2,100,2,100),(237,28,36,1,100,1,100));
    WorldGenerator g=town.Generator;

    // Only (31,35) is red, beside the grey column at x=30. Even so, cells 31 to 33 are expected to
    // carry code 60 with rotation 3 and cell ids in the 153x, 154x and 155x ranges.
    Assert.InRange(g.Cells[31,35],1530,1532);
    Assert.InRange(g.Cells[32,35],1540,1542);
    Assert.InRange(g.Cells[33,35],1550,1552);
    Assert.Equal(new[] { 3,3,3,60,60,60 },new[] { g.Rot[31,35],g.Rot[32,35],g.Rot[33,35],g.grid[31,35],g.grid[32,35],g.grid[33,35] });

    // The red pixel at (31,51) sits in the corner of the two grey roads. The unpainted cell above
    // it is expected to become grid 61.
    Assert.Equal((1570,3),(g.Cells[31,51],g.Rot[31,51]));
    Assert.Equal((1560,61,3),(g.Cells[31,52],g.grid[31,52],g.Rot[31,52]));

    // In the 3 x 3 orange square, the centre (61,61) becomes 130 while the edge cells keep 131.
    Assert.Equal((131,130,131),(g.grid[60,60],g.grid[61,61],g.grid[62,61]));
    Assert.InRange(g.Cells[61,61],1610,1612);
    Assert.InRange(g.Cells[60,60],1590,1594);
    Assert.Equal(2,g.Rot[60,60]);

    // The 5 x 5 green block's interior reads 8, while the one-pixel green line beside it stays 7.
    Assert.Equal((8,7),(g.grid[82,22],g.grid[87,22]));
    Assert.Equal((8036,8027),(g.Cells[82,22],g.Cells[87,22]));

    // The same red-beside-grey layout at the right border still gives the 153x/154x run. At the
    // left border (x=1), it gives cell 2000 instead.
    Assert.InRange(g.Cells[126,100],1530,1532);
    Assert.InRange(g.Cells[127,100],1540,1542);
    Assert.Equal((2000,0),(g.Cells[1,100],g.Rot[1,100]));
  }

  [Fact]
  public void RoadPatternsAndVillageAndDowntownMasks()
  {
    using TownFixture town=Generate(
      (195,195,195,80,80,90,80),(195,195,195,80,81,80,90),(195,195,195,85,81,85,90),
      (195,195,195,95,100,115,100),(127,127,127,100,101,104,101),
      (195,195,195,95,110,115,110),(34,177,76,100,111,104,111));
    WorldGenerator g=town.Generator;

    // The grey lines form a corner at (80,80), a T at (85,80) and two straight runs. Both runs use
    // cell 8010 and differ only in rotation.
    Assert.Equal((8014,3),(g.Cells[80,80],g.Rot[80,80]));
    Assert.Equal((8015,3),(g.Cells[85,80],g.Rot[85,80]));
    Assert.Equal((8010,0),(g.Cells[82,80],g.Rot[82,80]));
    Assert.Equal((8010,1),(g.Cells[80,82],g.Rot[80,82]));
    Assert.Equal((1703,1702,3),(g.Cells[80,84],g.Cells[80,85],g.Rot[80,85]));

    // The grey-127 strip under the road is painted as code 90 but is expected as 91, with its own
    // text.
    Assert.Equal((1660,2,91),(g.Cells[102,101],g.Rot[102,101],g.grid[102,101]));
    Assert.Equal("rrrxxx...",g.Text[102,101]);
    Assert.InRange(g.Cells[102,111],1750,1759);
    Assert.Equal(0,g.Rot[102,111]);
  }

  [Fact]
  public void MarkerQuadsSpawnPropsThatThePrefsAllow()
  {
    // Both prefs are set to 1 and then to 0 before Start, so one loop checks that the props appear
    // and the other that they are suppressed.
    foreach (int render in new[] { 1,0 })
    {
      using TownFixture town=new TownFixture();
      PlayerPrefs.SetInt("DoRenderTrees",render);
      PlayerPrefs.SetInt("DoRenderGrass",render);
      town.Prefab("baum ld5 mobile");
      town.Prefab("Garbage");
      town.Cell(1001,TownFixture.Quad(72,0,1),TownFixture.Quad(72,0,0.9f),TownFixture.Quad(67));
      town.Cache((10,10,1,1001,0));
      town.Look(10.5f,10.5f);
      town.Start(1);

      // Cell (10,10) at 20 units per cell puts its centre at 210.
      Assert.Equal(new Vector3(210,0,210),GameObject.Find("Garbage(Clone)").transform.position);
      Assert.Equal(render==1,GameObject.Find("baum ld5 mobile(Clone)")!=null);
      // A quad gives 6 vertices, so render 0 must leave the material 67 buffer empty.
      Assert.Equal(render*6,town.Generator.Clusters[2,2].MaterialBuffers.Single(b => b.MaterialIndex==67).meshverticeslist.Count);
    }
  }

  [Fact]
  public void AMarkerWithAnUnknownUvSpawnsNothing()
  {
    using TownFixture town=new TownFixture();
    town.Cell(1001,TownFixture.Quad(72,0.5f,0.5f));
    town.Cache((10,10,1,1001,0));
    town.Look(10.5f,10.5f);
    town.Start(1);

    Assert.Contains("OBJECT 0.5 0.5",town.Log.ToString());
    // A material 72 quad with UV (0.5,0.5) is logged and kept as one object with status 1.
    Assert.Equal(1,Assert.Single(town.Generator.ObjectsList).status);
  }

  [Fact]
  public void StartGoesOnWithoutPlayerOrTrafficManager()
  {
    using TownFixture town=new TownFixture(player:false,traffic:false);
    town.Cache();
    town.Start(1);

    Assert.Contains("No Player",town.Errors.ToString());
    Assert.Contains("World creation done",town.Log.ToString());
    Assert.DoesNotContain("Traffic:",town.Log.ToString());
  }

  [Fact]
  public void UploadsTheBufferOnScreenFirst()
  {
    using TownFixture town=new TownFixture();
    town.Cell(1001,TownFixture.Quad(0));
    town.Cache((13,10,1,1001,0),(20,10,1,1001,0));
    // The camera is over cell (20,10), so its cluster [4,2] uploads on the first frame and cluster
    // [2,2] only on the next one.
    town.Look(20.5f,10.5f);
    town.Start(1);
    town.Frames(1);

    Assert.Empty(town.Generator.Clusters[2,2].MaterialBuffers[0].meshFilter.mesh.vertices);
    Assert.Equal(6,town.Generator.Clusters[4,2].MaterialBuffers[0].meshFilter.mesh.vertices.Length);
    town.Frames(1);
    Assert.Equal(6,town.Generator.Clusters[2,2].MaterialBuffers[0].meshFilter.mesh.vertices.Length);
  }
}
