/*
 * Region only holds fields: a type flag, a usage count, coordinate pairs, an area and X and Y
 * sizes.
 */
using System;


using UnityEngine;

public class Region
{
	public int Type; // -1 closed,  0 free
	public int Used;
	public int X,Y,X1,Y1,X2,Y2;
	public int Area; // площадь полная
	public int SizeX , SizeY;

        public Region()
        {
        }

	public void Apply(WorldGenerator world)
	{
		;
	}
}
