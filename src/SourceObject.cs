using System.Collections.Generic;


using UnityEngine;

public class SourceObject
{
	public List<PolySimple> Polys;
	public List<RoadPoint> CellTracks;
	/// <summary>
	/// Both lists start empty, never null, so callers can add directly.
	/// </summary>
	public SourceObject()
	{
		Polys = new List<PolySimple>();
		CellTracks = new List<RoadPoint>();
	}
}

/// <summary>
/// One quad of a cell file in cell coordinates, local x and z from 0 to 1 across the cell, with
/// its material and the uvs of its four corners.
/// </summary>
public class PolySimple
{
	public int MaterialIndex;
	public Vector3 p0,p1,p2,p3;
	public Vector2 uv0,uv1,uv2,uv3;
	public int Type;
	public int Height0,Height1,Height2,Height3;

	public PolySimple(int aMaterialIndex,Vector3 ap0,Vector3 ap1,Vector3 ap2,Vector3 ap3,Vector2 auv0,Vector2 auv1,Vector2 auv2,Vector2 auv3,int aType,int aHeight0,int aHeight1,int aHeight2,int aHeight3)
	{
		MaterialIndex=aMaterialIndex;
		p0=ap0;
		p1=ap1;
		p2=ap2;
		p3=ap3;
		uv0=auv0;
		uv1=auv1;
		uv2=auv2;
		uv3=auv3;
		Type=aType;
		Height0=aHeight0;
		Height1=aHeight1;
		Height2=aHeight2;
		Height3=aHeight3;
	}
}

/// <summary>
/// One road segment from p0 to p1: in cell coordinates in a cell file, in world coordinates in
/// WorldGenerator.WorldTracks.
/// </summary>
public class RoadPoint
{
	public int Type;
	public Vector3 p0;
	public Vector3 p1;

	public RoadPoint(int aType,Vector3 ap0,Vector3 ap1)
	{
		Type=aType;
		p0=ap0;
		p1=ap1;
	}
}
