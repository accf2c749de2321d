using System.IO;
using UnityEngine;

/// <summary>
/// Fills the cached stage prefabs the game instantiates from Resources "Stages/&lt;name&gt;" (StageControl.LoadAllStages
/// reads the same cached objects), so StageControl.LoadStage clones what is built here. Layout (world units, fighters
/// stand on y = 0, x = 0 in the middle): root with StageControl; SpawnPoints (four points per team, team 0 left, team 1
/// right, teams 2 and 3 higher up, eight free-for-all points); Background (BackgroundControl) with Props holding one
/// crate (MeshFilter + BoxCollider); CameraBounds (two entries per side); PreviewCamPos.
/// </summary>
public static class StageScene
{
    public static GameObject Build(string name)
    {
        GameObject prefab = Resources.Load<GameObject>("Stages/" + name);
        if (prefab.transform.childCount > 0)
        {
            return prefab;
        }
        if (prefab.GetComponent<StageControl>() == null)
        {
            prefab.AddComponent<StageControl>();
        }

        // Components are added after parenting under the prefab, so they stay asleep like a prefab's.
        SpawnPoints spawnPoints = SceneBuilder.Part(prefab.transform, "SpawnPoints", Vector3.zero).gameObject.AddComponent<SpawnPoints>();
        spawnPoints.teamA = row(-10f, -5f, 0f);
        spawnPoints.teamB = row(10f, 5f, 0f);
        spawnPoints.teamC = row(-10f, -5f, 10f);
        spawnPoints.teamD = row(10f, 5f, 10f);
        spawnPoints.freeForAll = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            spawnPoints.freeForAll[i] = new Vector3(-28f + i * 8f, 0f, 0f);
        }

        Transform background = SceneBuilder.Part(prefab.transform, "Background", Vector3.zero);
        background.gameObject.AddComponent<BackgroundControl>();
        Transform props = SceneBuilder.Part(background, "Props", Vector3.zero);
        Transform crate = SceneBuilder.Part(props, "Crate", new Vector3(0f, 0f, 5f));
        crate.gameObject.AddComponent<MeshFilter>().sharedMesh = quad();
        crate.gameObject.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);

        CameraBounds cameraBounds = SceneBuilder.Part(prefab.transform, "CameraBounds", Vector3.zero).gameObject.AddComponent<CameraBounds>();
        cameraBounds.left = new float[] { -40f, -30f };
        cameraBounds.right = new float[] { 40f, 30f };
        cameraBounds.top = new float[] { 30f, 20f };
        cameraBounds.bottom = new float[] { 0f, 5f };

        SceneBuilder.Part(prefab.transform, "PreviewCamPos", new Vector3(0f, 10f, -60f));
        return prefab;
    }

    /// <summary>
    /// Builds every stage prefab under Resources/Stages (the setup screen lists and loads all of them).
    /// </summary>
    public static void BuildAll()
    {
        foreach (string file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Stages"), "*.prefab"))
        {
            Build(Path.GetFileNameWithoutExtension(file));
        }
    }

    private static Vector3[] row(float x, float step, float y)
    {
        Vector3[] points = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            points[i] = new Vector3(x + i * step, y, 0f);
        }
        return points;
    }

    private static Mesh quad()
    {
        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] { new Vector3(-1, 0, 0), new Vector3(-1, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0) };
        mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        mesh.colors32 = new Color32[] { Color.white, Color.white, Color.white, Color.white };
        return mesh;
    }
}
