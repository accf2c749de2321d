/*
 * Holds two endpoints and an accompanying vector, stored exactly as the constructor receives them.
 */
using UnityEngine;

public class Edge
{
    public Vector3 p0;
    public Vector3 p1;
    public Vector3 normal;

    public Edge(Vector3 p0, Vector3 p1, Vector3 normal)
    {
        this.p0 = p0;
        this.p1 = p1;
        this.normal = normal;
    }
}
