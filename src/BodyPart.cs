/*
 * Holds one body part's vertex and triangle index ranges in a mesh, plus its bone indices, name,
 * vital flag and optional stats; the constructor sets only the ranges and stats.
 */
using UnityEngine;

public class BodyPart
{
    public int startVertex, endVertex;
    public int startTriangle, endTriangle;
    public int boneIndex;
    public int parentBoneIndex;
    public string name;
    public bool isVital;
    public Stats stats;

    public BodyPart(int startVertex, int endVertex, int startTriangle, int endTriangle, Stats stats = null)
    {
        this.startVertex = startVertex;
        this.endVertex = endVertex;
        this.startTriangle = startTriangle;
        this.endTriangle = endTriangle;
        this.stats = stats;
    }
}
