// Does the Unity engine's part of starting the town scripts: builds the scene objects that
// WorldGenerator looks up, runs frames while the camera flies across the town and back, and
// writes the map texture.
//   dotnet run --project example -- <template.png> <LoadWorldFromCache> [DebugMode] [map.png]
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

GameObject world=new GameObject("_World");
WorldGenerator generator=world.AddComponent<WorldGenerator>();
world.AddComponent<TileGenerator>();
new GameObject("_Roads").AddComponent<RoadManager>();
new GameObject("_Scene");
new GameObject("BuyHybrid");
GameObject camera=new GameObject("_MainCamera");
camera.tag="MainCamera";
camera.AddComponent<Camera>();
camera.transform.rotation=Quaternion.Euler(90,0,0);

Texture2D template=new Texture2D(1,1);
template.LoadImage(File.ReadAllBytes(args[0]));
template.name=Path.GetFileNameWithoutExtension(args[0]);
generator.Templates.Add(template);
generator.LoadWorldFromCache=int.Parse(args[1]);
if (args.Length>2) generator.DebugMode=int.Parse(args[2]);
string mapFile=args.Length>3 ? args[3] : Path.ChangeExtension(args[0],".map.png");

// The camera looks down from 100 units and moves along the town's diagonal, out in the first
// half of the frames and back in the second. M opens the full map after a third and closes it
// after two thirds.
const int Frames=240;
const float CellSize=20f;
Stopwatch watch=Stopwatch.StartNew();
float deltaTime=0;
for (int frame=0;frame<Frames;frame++)
{
  float along=frame<Frames/2 ? frame/(Frames/2f) : (Frames-frame)/(Frames/2f);
  float cell=10.5f+100*along;
  camera.transform.position=new Vector3(cell*CellSize,100,cell*CellSize);
  if (frame==Frames/3 || frame==2*Frames/3) EngineLoop.PressKey(KeyCode.M);
  EngineLoop.RunFrame(deltaTime);
  deltaTime=(float)watch.Elapsed.TotalSeconds;
  watch.Restart();
}

Console.WriteLine("Last frame's GUI:");
foreach (GUIDrawing drawing in GUI.Drawn) Console.WriteLine("  "+drawing);
if (generator.image!=null)
{
  File.WriteAllBytes(mapFile,generator.image.EncodeToPNG());
  Console.WriteLine("Map written to "+mapFile);
}
