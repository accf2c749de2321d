/*
 * Drives battle scenes frame by frame and checks what the stage, effects and character-side
 * components leave in the scene. Most tests boot the game and build any extra content from plain
 * GameObjects through the part and quad helpers. They then start a battle or load a stage, advance
 * EngineLoop, and check transforms, meshes, audio and UI children. Objects added to a stage prefab
 * before Begin or LoadStage are read back from the loaded copy under StageControl.instance, not
 * from the prefab. Several tests end by requiring BattleScene.Errors to be empty, so an error
 * logged at any point during the run fails them.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 41 and 42: camera, trails, particles and damage text; stages and what they hold (background props, grass,
/// water, ships, props, cauldron potions) and the character-side parts (LimbIK, RangedWeaponControl, MeshControl,
/// CapeControl, outline generators, MeshCombine).
/// </summary>
public class BattleStageTests : GameTest
{
    /// <summary>
    /// Creates a named child GameObject under parent and adds each listed component type in order.
    /// With no types it is a bare named transform, which the tests use as anchors such as
    /// PotionSpawnPos, Bowstring or ChargeEffects.
    /// </summary>
    private static Transform part(Transform parent, string name, params Type[] components)
    {
        Transform t = new GameObject(name).transform;
        t.parent = parent;
        foreach (Type type in components)
        {
            t.gameObject.AddComponent(type);
        }
        return t;
    }

    /// <summary>
    /// Builds a four-vertex quad spanning x from -1 to 1 and y from 0 to 1 at depth z, with
    /// triangles (0,1,2) and (0,2,3), UVs matching the corners so that uv[2] is (1,1), and a
    /// default bone weight per vertex. The z argument lets two quads sit at different depths when
    /// MeshCombine merges them.
    /// </summary>
    private static Mesh quad(float z = 0f)
    {
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(-1, 0, z), new Vector3(-1, 1, z), new Vector3(1, 1, z), new Vector3(1, 0, z) };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        mesh.uv = new[] { Vector2.zero, Vector2.up, new Vector2(1f, 1f), Vector2.right };
        mesh.boneWeights = new BoneWeight[4];
        mesh.RecalculateNormals();
        return mesh;
    }

    /// <summary>
    /// After 120 frames the camera's x is expected to sit at the midpoint of the two root
    /// rigidbodies, to one decimal, and behind the fighters at a z below -10.
    /// </summary>
    [Fact]
    public void CameraFramesTheFightersWithinBoundsShakesAndShowsTrailsBloodDamageTextAndWind()
    {
        Boot();
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(2, 1));
        Transform cam = GameObject.Find("Main Camera").transform;
        CharacterControl a = BattleScene.Character(0);
        CharacterControl b = BattleScene.Character(1);
        EngineLoop.RunFrames(120);
        Assert.Equal((a.GetRootRbPos().x + b.GetRootRbPos().x) / 2f, cam.position.x, 1);
        Assert.True(cam.position.z < -10f);

        // Moving the second fighter to x = 500 puts the midpoint far beyond 30, so the expected
        // camera x of 30 shows the camera is being held back by the stage's bounds.
        b.GetRootRb().position = new Vector3(500f, 1f, 0f);
        EngineLoop.RunFrames(120);
        Assert.Equal(30f, cam.position.x, 1);

        // The weapon-to-chest collision starts the shake, trail, blood and damage text. Moving the
        // weapon up one unit per frame for five frames gives the trail new positions, and it must
        // reach at least four vertices.
        BattleScene.Collide(BattleScene.Bone(a, "Weapon_R"), BattleScene.Bone(b, "Chest"), Vector3.zero, Vector3.right);
        Transform weapon = BattleScene.Bone(a, "Weapon_R").transform;
        for (int i = 0; i < 5; i++)
        {
            weapon.position += Vector3.up;
            EngineLoop.Frame();
        }
        // While the camera shakes, its AudioListener child is expected to sit off the camera's own
        // x, compared to two decimals.
        Assert.NotEqual(cam.Find("AudioListener").position.x, cam.position.x, 2);
        Assert.True(GameObject.Find("TrailControl").GetComponent<MeshFilter>().sharedMesh.vertexCount >= 4);
        Assert.NotNull(GameObject.Find("ParticleControl").transform.Find("BloodExplosion(Clone)"));
        Transform damageText = GameObject.Find("UI/Canvas/DamageText").transform;
        // Two children right after the hit and one after 120 more frames means the hit's text is
        // removed while one other child stays.
        Assert.Equal(2, damageText.childCount);
        EngineLoop.RunFrames(120);
        Assert.Equal(1, damageText.childCount);

        // Wind volume must reach exactly 1 within 150 frames of ToggleWind(true) and drop back to
        // 0 within 90 frames of ToggleWind(false). SetWindPosAndDir moves the effect to the given
        // position.
        AudioSource wind = a.GetWindEffect().GetComponent<AudioSource>();
        a.ToggleWind(true);
        a.SetWindPosAndDir(Vector3.one, Vector3.right);
        EngineLoop.RunFrames(150);
        Assert.Equal(1f, wind.volume);
        Assert.True(Vector3.Distance(Vector3.one, wind.transform.position) < 1e-4f);
        a.ToggleWind(false);
        EngineLoop.RunFrames(90);
        Assert.Equal(0f, wind.volume);
        Assert.Empty(BattleScene.Errors);
    }

    [Fact]
    public void LoadStageScalesBoundsSpawnPointsAndWaterAndMergesProps()
    {
        Boot();
        GameObject prefab = StageScene.Build("Stage_Forest");
        // Water is added to the prefab's Background before LoadStage so that the loaded copy
        // carries it. Initialize is then called on the copy. The camera is created first because
        // the assertions expect the main camera's depth texture mode to become DepthNormals.
        Transform water = part(prefab.transform.Find("Background"), "Water", typeof(MeshRenderer), typeof(WaterControl));
        water.GetComponent<MeshRenderer>().sharedMaterial = new Material();
        water.GetComponent<MeshRenderer>().sharedMaterial.SetFloat("_HorizonEdge", 1f);
        water.localScale = new Vector3(8f, 1f, 8f);
        Camera mainCamera = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();

        // A size multiplier of 2 scales the stage root to 2. A prefab spawn point at x = -10
        // therefore reads back as -20 from GetSpawnPoints, while the prefab's own list stays at
        // -10. The water's local x scale goes from 8 to 4, which at parent scale 2 keeps its world
        // width at 8.
        StageControl.LoadStage("Stage_Forest", 2);
        StageControl stage = StageControl.instance;
        stage.transform.Find("Background/Water").GetComponent<WaterControl>().Initialize();
        EngineLoop.Frame();

        Assert.Equal(Vector3.one * 2f, stage.transform.localScale);
        Assert.Equal(new Vector3(-20f, 0f, 0f), stage.GetSpawnPoints(0)[0]);
        Assert.Equal(new Vector3(-10f, 0f, 0f), prefab.transform.Find("SpawnPoints").GetComponent<SpawnPoints>().teamA[0]);
        Assert.Equal(new Vector3(-56f, 0f, 0f), stage.GetFreeForAllSpawnPoints()[0]);
        Assert.Equal(-80f, stage.transform.Find("CameraBounds").GetComponent<CameraBounds>().left[0]);
        Assert.Equal(0.015f, RenderSettings.fogDensity, 5);
        Assert.Equal(4f, stage.transform.Find("Background/Water").localScale.x);
        Assert.Equal(DepthTextureMode.DepthNormals, mainCamera.depthTextureMode);
        // Props are expected to be merged into a single mesh on the Props object with no children
        // left. The merged result has four vertices and a box collider centred at (0, 0.5, 5).
        Transform props = stage.transform.Find("Background/Props");
        Assert.Equal(0, props.childCount);
        Assert.Equal(4, props.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal(new Vector3(0f, 0.5f, 5f), props.GetComponent<BoxCollider>().center);
    }

    [Fact]
    public void StageGrassWaterShipsPropsAndCauldronPotionsRunInBattle()
    {
        Boot();
        // All content below is added to the Stage_Island prefab before the battle starts, and
        // every assertion after Begin reads the loaded copy.
        Transform stage = StageScene.Build("Stage_Island").transform;
        GrassControl area = part(stage, "Grass", typeof(GrassControl)).GetComponent<GrassControl>();
        // The edge grass shares the area grass's spot list, so both meshes come from the same 4 by
        // 3 spot. The later checks expect 24 vertices for the area grass and 12 for the edge
        // grass.
        area.grassSpots = new System.Collections.Generic.List<GrassSpot> { new GrassSpot(Vector3.zero, new Vector2(4f, 3f)) };
        GrassControl edge = part(stage, "EdgeGrass", typeof(GrassControl)).GetComponent<GrassControl>();
        edge.grassType = GrassControl.GrassType.Edge;
        edge.grassSpots = area.grassSpots;
        // The sea material's amplitude of 0.5 is what the later check relies on when it expects
        // some generated vertices off y = 0.
        Transform sea = part(stage, "Sea", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(WaterControlOLD), typeof(GenerateWater));
        sea.GetComponent<MeshRenderer>().sharedMaterial = new Material();
        sea.GetComponent<MeshRenderer>().sharedMaterial.SetFloat("_Amplitude", 0.5f);
        sea.localScale = new Vector3(2f, 1f, 1f);
        part(part(stage, "Ships", typeof(MoveShips)), "Ship");
        Transform cart = part(stage, "Cart", typeof(Rigidbody), typeof(BoxCollider));
        // The barrel sits under a cart that has its own rigidbody and collider. After loading, the
        // two colliders are expected to ignore each other.
        PropControl barrel = part(cart, "Barrel", typeof(BoxCollider), typeof(PropControl)).GetComponent<PropControl>();
        barrel.propType = PropControl.PropType.Wood;
        Transform cauldron = part(stage, "Cauldron");
        // Both glow objects get a quad mesh. Five charge effects, explosion effects and inactive
        // potions are created with matching indices, and CauldronControl is added only after all
        // of these children exist.
        foreach (string glow in new[] { "Glow_Top", "Glow_Front" })
        {
            part(cauldron, glow, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>().sharedMesh = quad();
        }
        Transform charges = part(cauldron, "ChargeEffects");
        Transform explosions = part(cauldron, "ExplosionEffects");
        Transform potions = part(cauldron, "Potions");
        part(cauldron, "PotionSpawnPos").localPosition = new Vector3(0f, 3f, 0f);
        for (int i = 0; i < 5; i++)
        {
            part(part(charges, "Charge" + i, typeof(ParticleSystem)), "Particles", typeof(ParticleSystem));
            part(explosions, "Explosion" + i, typeof(ParticleSystem));
            Transform potion = part(potions, "Potion" + i, typeof(Rigidbody));
            potion.gameObject.SetActive(false);
            potion.gameObject.AddComponent<PotionControl>();
        }
        cauldron.gameObject.AddComponent<CauldronControl>();
        Transform sounds = GameObject.Find("AudioControl/SoundEffects").transform;

        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0), BattleScene.Fighter(2, 1));
        Transform loaded = StageControl.instance.transform;
        int soundCount = sounds.childCount;
        // OnJointBreak is non-public, so it is invoked through reflection on the loaded barrel
        // with a break force of 10. One extra child under AudioControl/SoundEffects is expected,
        // meaning one sound was spawned.
        typeof(PropControl).GetMethod("OnJointBreak", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(loaded.Find("Cart/Barrel").GetComponent<PropControl>(), new object[] { 10f });
        Assert.Equal(soundCount + 1, sounds.childCount);
        // Returns the first clone found among Potion0, Potion1, Potion3 and Potion4, or null if
        // none exists yet. RunUntil waits up to 600 frames for one to appear, and it must be
        // moving upward.
        Func<GameObject> spawned = () => Array.Find(Array.ConvertAll(new[] { 0, 1, 3, 4 }, i => GameObject.Find("Potion" + i + "(Clone)")), x => x != null);
        Assert.True(EngineLoop.RunUntil(() => spawned() != null, 600));
        Assert.True(spawned().GetComponent<Rigidbody>().velocity.y > 0f);

        Assert.Equal(24, loaded.Find("Grass").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal(12, loaded.Find("EdgeGrass").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Mesh seaMesh = loaded.Find("Sea").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(42, seaMesh.vertexCount);
        Assert.Contains(seaMesh.vertices, v => Mathf.Abs(v.y) > 0.01f);
        Assert.NotEqual(0f, loaded.Find("Ships/Ship").localPosition.x);
        Assert.True(Physics.GetIgnoreCollision(loaded.Find("Cart/Barrel").GetComponent<BoxCollider>(), loaded.Find("Cart").GetComponent<BoxCollider>()));
    }

    /// <summary>
    /// In both rows, the named bone's x scale doubles from 1.001 to 2.002 one frame after the
    /// potion touches the chest. The potion is destroyed and its explosion effect cloned. After 320
    /// more frames the scale is back to 1.001 and the PotionEffect component has been removed.
    /// </summary>
    [Theory]
    [InlineData(PotionControl.PotionType.Green, "Weapon_R")]
    [InlineData(PotionControl.PotionType.Purple, "Head")]
    public void PotionPickupGrowsABoneForFiveSeconds(PotionControl.PotionType type, string bone)
    {
        Boot();
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(2, 1));
        GameObject potion = new GameObject("Potion", typeof(Rigidbody), typeof(PotionControl));
        potion.GetComponent<PotionControl>().potionType = type;
        // The inactive ExplosionEffect child is what the later check expects to find cloned, under
        // the name ExplosionEffect(Clone).
        part(potion.transform, "ExplosionEffect").gameObject.SetActive(false);
        Transform grown = BattleScene.Bone(BattleScene.Character(0), bone).transform;

        BattleScene.Collide(potion.GetComponent<PotionControl>(), BattleScene.Bone(BattleScene.Character(0), "Chest"), Vector3.zero, Vector3.up);
        EngineLoop.Frame();

        Assert.Equal(2.002f, grown.localScale.x, 4);
        Assert.True(potion == null);
        Assert.NotNull(GameObject.Find("ExplosionEffect(Clone)"));
        EngineLoop.RunFrames(320);
        Assert.Equal(1.001f, grown.localScale.x, 4);
        Assert.Null(BattleScene.Character(0).GetComponent<PotionEffect>());
    }

    [Fact]
    public void PhysTestTakesEachKeyPressOnceWhateverTheNumberOfPhysicsSteps()
    {
        // There is no Boot call here: the run has only the two spheres and the PhysTest object
        // created below.
        Rigidbody sphereA = new GameObject("Sphere A", typeof(Rigidbody)).GetComponent<Rigidbody>();
        new GameObject("Sphere B", typeof(Rigidbody));
        new GameObject("PhysTest", typeof(PhysTest));

        // The first frame runs no physics step.
        Input.SetKey(KeyCode.Space, true);
        EngineLoop.Frame();
        Assert.Equal(0.2f, Time.timeScale);

        // At 0.001 s a step, several run in one frame.
        Input.SetKey(KeyCode.A, true);
        EngineLoop.Frame();
        // A velocity of exactly 20 after a frame with several physics steps shows that the A press
        // was applied once, not once per step.
        Assert.Equal(20f, sphereA.velocity.x);
    }

    [Fact]
    public void CharacterPartsPoseFireRecolourOutlineAndCombine()
    {
        Boot();
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(2, 1));
        CharacterControl fighter = BattleScene.Character(0);

        // LimbIK is added at runtime and initialised by hand. SetLimbPos for Right Arm must place
        // the IK target exactly at the given point and rotate the lower arm away from its original
        // pose.
        LimbIK ik = fighter.gameObject.AddComponent<LimbIK>();
        ik.Initialize();
        Transform hand = fighter.transform.Find("Armature/Chest/UpperArm_R/LowerArm_R");
        Quaternion pose = hand.rotation;
        Vector3 target = hand.position + Vector3.up * 0.2f;
        ik.SetLimbPos("Right Arm", hand.position + Vector3.forward, target);
        Assert.True(Vector3.Distance(target, fighter.transform.Find("IK/Right Arm/Target").position) < 1e-4f);
        Assert.NotEqual(pose, hand.rotation);
        // ConnectTwoHanderToLeftHand is expected to leave a second CharacterJoint on Weapon_R
        // whose connected body is the left lower arm's rigidbody.
        ik.ConnectTwoHanderToLeftHand();
        Assert.Same(fighter.transform.Find("Armature/Chest/UpperArm_L/LowerArm_L").GetComponent<Rigidbody>(), hand.Find("Weapon_R").GetComponents<CharacterJoint>()[1].connectedBody);

        // The bow gets a Bowstring and an inactive Projectile child. After Initialize and Fire, 60
        // frames must yield one projectile under the fighter's Projectiles, the Projectile child
        // active again, and an Arrow copy on the bow that keeps the quad's UVs and has an
        // OuterOutline.
        Transform bow = part(hand.Find("Weapon_R"), "Bow", typeof(RangedWeaponControl));
        part(bow, "Bowstring");
        part(bow, "Projectile").gameObject.SetActive(false);
        GameObject arrow = new GameObject("Arrow", typeof(MeshFilter), typeof(MeshRenderer));
        arrow.GetComponent<MeshFilter>().sharedMesh = quad();
        bow.GetComponent<RangedWeaponControl>().Initialize(fighter, arrow, new Material(), new Vector4(0.5f, 0.5f, 0.5f, 0.5f));
        bow.GetComponent<RangedWeaponControl>().Fire();
        EngineLoop.RunFrames(60);
        Assert.Equal(1, fighter.transform.Find("Projectiles").childCount);
        Assert.True(bow.Find("Projectile").gameObject.activeSelf);
        Transform loaded = bow.Find("Arrow");
        Assert.Equal(new Vector2(1f, 1f), loaded.GetComponent<MeshFilter>().sharedMesh.uv[2]);
        Assert.NotNull(loaded.Find("OuterOutline"));

        GameObject cape = new GameObject("Cape", typeof(CapeControl));
        SkinnedMeshRenderer capeMesh = part(cape.transform, "Mesh", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
        // The texture has two pixels, white then black. The expected results show the white pixel
        // taking the cape colour while the black one stays. The blue call is checked after a
        // frame, so a later colour change still reaches the texture.
        Texture2D texture = new Texture2D(2, 1);
        texture.SetPixels32(new Color32[] { Color.white, Color.black });
        capeMesh.sharedMaterial = new Material();
        capeMesh.sharedMaterial.mainTexture = texture;
        cape.GetComponent<CapeControl>().Initialize();
        cape.GetComponent<CapeControl>().SetCapeColor(Color.red);
        Assert.Equal(new Color32[] { Color.red, Color.black }, ((Texture2D)capeMesh.material.mainTexture).GetPixels32());
        cape.GetComponent<CapeControl>().SetCapeColor(Color.blue);
        EngineLoop.Frame();
        Assert.Equal(new Color32[] { Color.blue, Color.black }, ((Texture2D)capeMesh.material.mainTexture).GetPixels32());

        // A single object carries both outline generators. The mesh outline is read from child 0
        // and the ragdoll outline from child 1.
        GameObject box = new GameObject("Box", typeof(MeshFilter), typeof(MeshRenderer), typeof(GenerateOutline), typeof(SkinnedMeshRenderer), typeof(GenerateRagdollOutline));
        box.GetComponent<MeshFilter>().mesh = quad();
        box.GetComponent<SkinnedMeshRenderer>().sharedMesh = quad();
        box.GetComponent<SkinnedMeshRenderer>().rootBone = hand;
        box.GetComponent<SkinnedMeshRenderer>().bones = new[] { hand };
        GameObject body = new GameObject("Body", typeof(MeshCombine));
        Transform meshes = part(body.transform, "Meshes");
        part(meshes, "A", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>().sharedMesh = quad();
        part(meshes, "B", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>().sharedMesh = quad(1f);
        // Space is held for exactly one frame, and the checks that follow expect the outline
        // generators and MeshCombine to have acted during it.
        Input.SetKey(KeyCode.Space, true);
        EngineLoop.Frame();
        Input.SetKey(KeyCode.Space, false);
        Mesh outline = box.transform.GetChild(0).GetComponent<MeshFilter>().mesh;
        // The outline's triangles are the quad's (0,1,2,0,2,3) in reverse order, which flips the
        // winding. Vertex 0 moves from (-1,0,0) to (-1.02,-0.02,-0.02), pushed 0.02 out along each
        // axis.
        Assert.Equal(new[] { 3, 2, 0, 2, 1, 0 }, outline.triangles);
        Assert.Equal(new Vector3(-1.02f, -0.02f, -0.02f), outline.vertices[0]);
        Assert.Equal(Color.black, (Color)outline.colors32[0]);
        Assert.Equal(4, box.transform.GetChild(1).GetComponent<SkinnedMeshRenderer>().sharedMesh.vertexCount);
        Assert.Equal(new[] { 3, 2, 0, 2, 1, 0 }, box.transform.GetChild(1).GetComponent<SkinnedMeshRenderer>().sharedMesh.triangles);
        // The two 4-vertex quads on A and B combine into one 8-vertex CombinedMesh, and source A
        // is deactivated.
        Assert.Equal(8, meshes.Find("CombinedMesh").GetComponent<SkinnedMeshRenderer>().sharedMesh.vertexCount);
        Assert.False(meshes.Find("A").gameObject.activeSelf);
        Assert.Empty(BattleScene.Errors);
    }
}
