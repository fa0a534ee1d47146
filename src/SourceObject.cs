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
