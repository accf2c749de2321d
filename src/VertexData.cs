/*
 * Pairs a vertex index with its position and normal, and orders vertices by position. It compares
 * x first, then y, then z, treating values that Mathf.Approximately calls equal as the same.
 */
using System;
using UnityEngine;

class VertexData : IComparable<VertexData> {
    public int index;
    public Vector3 pos;
    public Vector3 normal;

    public VertexData(int index, Vector3 pos, Vector3 normal) {
        this.index = index;
        this.pos = pos;
        this.normal = normal;
    }

    /// <summary>
    /// Example: (1,2,3) against (1,5,0) has equal x, then 2 &lt; 5 on y, so the result is -1. The
    /// normal and the index never affect the order.
    /// </summary>
    public int CompareTo(VertexData other) {
        if(Mathf.Approximately(pos.x, other.pos.x)) {
            if(Mathf.Approximately(pos.y, other.pos.y)) {
                if(Mathf.Approximately(pos.z, other.pos.z)) {
                    return 0;
                }else if(pos.z<other.pos.z) {
                    return -1;
                }else{
                    return 1;
                }
            }else if(pos.y<other.pos.y) {
                return -1;
            }else{
                return 1;
            }
        }else if(pos.x<other.pos.x) {
            return -1;
        }else{
            return 1;
        }
    }
}
