using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leaves a fading ribbon behind a weapon. pointA and pointB are local points on the weapon bone;
/// their world positions are recorded every frame, and the ones from the last trailDuration
/// seconds are sent to TrailControl as a strip of quads whose alpha falls from 1 at the newest
/// edge to 0 at the oldest.
/// </summary>
public class WeaponTrail : MonoBehaviour
{
    public Vector3 pointA;
    public Vector3 pointB;

    private float trailDuration = 0.1f;
    private Color trailColor = Color.white;

    private List<Vector3> pointsA = new List<Vector3>();
    private List<Vector3> pointsB = new List<Vector3>();
    private List<float> pointTimes = new List<float>();

    void Update()
    {
        // While paused TrailControl does not rebuild, so nothing is sent and nothing is recorded.
        if (BattleControl.instance == null || BattleControl.instance.paused || !TrailControl.IsInitialized())
        {
            return;
        }

        pointsA.Add(transform.TransformPoint(pointA));
        pointsB.Add(transform.TransformPoint(pointB));
        pointTimes.Add(Time.time);

        while (pointTimes.Count > 0 && Time.time - pointTimes[0] > trailDuration)
        {
            pointsA.RemoveAt(0);
            pointsB.RemoveAt(0);
            pointTimes.RemoveAt(0);
        }

        int count = pointTimes.Count;
        if (count < 2)
        {
            return;
        }

        List<Vector3> vertices = new List<Vector3>(count * 2);
        List<int> triangles = new List<int>((count - 1) * 6);
        List<Color> colors = new List<Color>(count * 2);
        Color color = trailColor;
        for (int i = 0; i < count; i++)
        {
            vertices.Add(pointsA[i]);
            vertices.Add(pointsB[i]);
            // Index 0 is the oldest sample, so it is fully transparent.
            color.a = (float)i / (count - 1);
            colors.Add(color);
            colors.Add(color);
        }
        for (int i = 0; i < count - 1; i++)
        {
            triangles.Add(i * 2);
            triangles.Add(i * 2 + 1);
            triangles.Add(i * 2 + 3);
            triangles.Add(i * 2);
            triangles.Add(i * 2 + 3);
            triangles.Add(i * 2 + 2);
        }
        TrailControl.instance.AddTrail(vertices, triangles, colors);
    }
}
