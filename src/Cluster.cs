/*
 * Cluster pairs a GameObject with triangle and cell counts and a list of material buffers.
 * SceneObject stores x and z plus either a type, status and GameObject, or a material buffer.
 */
using System.Collections.Generic;


using UnityEngine;

public class Cluster
{
	public GameObject go;
	public int Triangles;
	public int Cells;

	public List<MaterialBuffery> MaterialBuffers;
	public Cluster()
	{
		Triangles = 0;
		MaterialBuffers = new List<MaterialBuffery>();
	}
}

public class SceneObject
{
	public int x;
	public int z;
	public int type;
	public int status;
	public GameObject gameObject;
	public MaterialBuffery mb;
	public Vector3 screenPoint;
	public SceneObject(int ax,int az, int atype, int astatus, GameObject aGameObject)
	{
		x = ax;
		z = az;
		type = atype;
		status = astatus;
		gameObject =  aGameObject;
		mb = null;
	}
	/// <summary>
	/// Sets type to 3; status stays 0 and gameObject stays null by default.
	/// </summary>
	public SceneObject(int ax,int az, MaterialBuffery amb)
	{
		x = ax;
		z = az;
		mb = amb;
		type = 3;
	}

}
