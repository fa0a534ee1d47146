using System.Collections.Generic;


using UnityEngine;

/// <summary>
/// Holds the town's road network. WorldGenerator fills the three lists, where index p of each
/// describes one segment, and then calls StartManager.
/// </summary>
public class RoadManager : MonoBehaviour
{
  public List<Vector3> PointsFrom=new List<Vector3>();
  public List<Vector3> PointsTo=new List<Vector3>();
  public List<int> PointsType=new List<int>();
  /// <summary>
  /// For each segment, the segments that go on from its end.
  /// </summary>
  private List<List<int>> Next=new List<List<int>>();
  /// <summary>
  /// A segment goes on from another when its start lies this close to the other's end, measured
  /// as the sum of the axis distances.
  /// </summary>
  private float LinkDistance=0.5f;

  public void StartManager()
  {
    Next.Clear();
    int links=0;
    for (int i=0;i<PointsTo.Count;i++)
    {
      List<int> next=new List<int>();
      for (int j=0;j<PointsFrom.Count;j++)
      {
        if (j==i) continue;
        Vector3 d=PointsFrom[j]-PointsTo[i];
        if (Mathf.Abs(d.x)+Mathf.Abs(d.y)+Mathf.Abs(d.z)<LinkDistance)
        {
          next.Add(j);
        }
      }
      links+=next.Count;
      Next.Add(next);
    }
    Debug.Log("Road network: "+Next.Count+" segments, "+links+" links");
  }
}
