/*
 * Owns the splash mesh that every RainsplashBox under it shows: splashCount flat quads of
 * splashSize, lying on the ground (y = 0) at random places over an areaSize x areaSize square
 * centred on the box. The mesh is built on the first request and then shared.
 */
using UnityEngine;

public class RainsplashManager : MonoBehaviour
{
    public int splashCount = 100;
    public float splashSize = 0.5f;
    public float areaSize = 15.0f;
    public float areaHeight = 20.0f;

    private Mesh preGennedMesh;

    public Mesh GetPreGennedMesh()
    {
        if (preGennedMesh == null)
        {
            preGennedMesh = CreateMesh();
        }
        return preGennedMesh;
    }

    private Mesh CreateMesh()
    {
        Vector3[] vertices = new Vector3[splashCount * 4];
        Vector2[] uv = new Vector2[splashCount * 4];
        int[] triangles = new int[splashCount * 6];
        float halfArea = areaSize * 0.5f;
        float halfSize = splashSize * 0.5f;
        for (int i = 0; i < splashCount; i++)
        {
            float x = Random.Range(-halfArea, halfArea);
            float z = Random.Range(-halfArea, halfArea);
            int v = i * 4;
            vertices[v] = new Vector3(x - halfSize, 0, z - halfSize);
            vertices[v + 1] = new Vector3(x - halfSize, 0, z + halfSize);
            vertices[v + 2] = new Vector3(x + halfSize, 0, z + halfSize);
            vertices[v + 3] = new Vector3(x + halfSize, 0, z - halfSize);
            uv[v] = new Vector2(0, 0);
            uv[v + 1] = new Vector2(0, 1);
            uv[v + 2] = new Vector2(1, 1);
            uv[v + 3] = new Vector2(1, 0);
            // Clockwise seen from above, so the quads face up.
            int t = i * 6;
            triangles[t] = v;
            triangles[t + 1] = v + 1;
            triangles[t + 2] = v + 2;
            triangles[t + 3] = v;
            triangles[t + 4] = v + 2;
            triangles[t + 5] = v + 3;
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        return mesh;
    }
}
