using UnityEngine;

/// <summary>
/// The traffic manager. It drives on the road network of the RoadManager on _Roads.
/// </summary>
public class TileGenerator : MonoBehaviour
{
  private RoadManager Roads;

  public void StartManager()
  {
    Roads=GameObject.Find("_Roads").GetComponent<RoadManager>();
    Debug.Log("Traffic: "+Roads.PointsFrom.Count+" road segments to drive on");
  }
}
