// Stand-in for Graph Maker's WMG_Series: a graph series that keeps its points.
using System.Collections.Generic;
using UnityEngine;

public class WMG_Series : MonoBehaviour
{
    public List<Vector2> pointValues = new List<Vector2>();

    public void SetValue(int index, Vector2 value) => pointValues[index] = value;
}
