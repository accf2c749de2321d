/*
 * Fills the cached blank armature prefab with physics bones once, and returns it unchanged on
 * later calls. Build places each bone through bone, which adds its Rigidbody and BoneControl and
 * joins it to its parent's Rigidbody. Parents are therefore built before their children. robe then
 * links the leg pairs, and the weapons are joined to the forearms after they are made.
 */
using UnityEngine;

/// <summary>
/// Builds the Human and Dragon rigs the game instantiates from Resources "Armatures/<name>": fills the cached blank
/// prefab, so the game's Instantiate(Resources.Load(...)) clones it. Layout (world units, one voxel = 1, R on +x):
/// &lt;name&gt;/Armature/Chest (root, ControlPoint) with Hips/UpperLeg_*/LowerLeg_*, Head, UpperArm_*/LowerArm_*;
/// Mesh (SkinnedMeshRenderer); Secondary Bones/Weapon_R, Weapon_L (joined to the forearms), Projectile.
/// Every bone has a Rigidbody and a BoneControl; non-root bones a CharacterJoint to their parent.
/// </summary>
public static class Rig
{
    public static GameObject Build(string name)
    {
        GameObject prefab = Resources.Load<GameObject>("Armatures/" + name);
        // Resources.Load hands back the same prefab each time, so a filled one is returned as is;
        // filling it again would add a second Armature beside the first.
        if (prefab.transform.childCount > 0)
        {
            return prefab;
        }
        Transform armature = SceneBuilder.Part(prefab.transform, "Armature", Vector3.zero);
        // Chest is the root bone: Armature has no Rigidbody and Chest is not a Weapon, so bone
        // gives it no CharacterJoint.
        Transform chest = bone(armature, "Chest", new Vector3(0, 24, 0), BoneControl.BoneType.UpperBody, true, Vector3.zero);
        SceneBuilder.Part(chest, "ControlPoint", new Vector3(0, 6, 0));
        Transform hips = bone(chest, "Hips", new Vector3(0, -4, 0), BoneControl.BoneType.LowerBody, false, Vector3.up);
        Transform[] upperLegs = new Transform[2];
        Transform[] lowerLegs = new Transform[2];
        for (int s = 0; s < 2; s++)
        {
            string side = s == 0 ? "_R" : "_L";
            float x = s == 0 ? 2 : -2;
            // Offsets add up from the root, so the right lower leg sits at (2, 11, 0): Chest 24,
            // Hips -4 gives 20, and LowerLeg -9 gives 11.
            upperLegs[s] = bone(hips, "UpperLeg" + side, new Vector3(x, 0, 0), BoneControl.BoneType.LowerBody, false, Vector3.up);
            lowerLegs[s] = bone(upperLegs[s], "LowerLeg" + side, new Vector3(0, -9, 0), BoneControl.BoneType.LowerBody, false, Vector3.up);
        }
        for (int s = 0; s < 2; s++)
        {
            // Robe pairs: each leg points at its partner across the seam at x = 0.
            Vector3 towardPair = s == 0 ? Vector3.left : Vector3.right;
            robe(upperLegs[s], upperLegs[1 - s], towardPair);
            robe(lowerLegs[s], lowerLegs[1 - s], towardPair);
        }
        bone(chest, "Head", new Vector3(0, 12, 0), BoneControl.BoneType.Head, true, Vector3.down);
        Transform secondary = SceneBuilder.Part(prefab.transform, "Secondary Bones", Vector3.zero);
        for (int s = 0; s < 2; s++)
        {
            string side = s == 0 ? "_R" : "_L";
            float x = s == 0 ? 1 : -1;
            // With x = 1 the right upper arm sits at (4, 34, 0) and its forearm 6 further out at
            // (10, 34, 0). Each joint normal, Vector3.left * x, points back toward the body.
            Transform upperArm = bone(chest, "UpperArm" + side, new Vector3(4 * x, 10, 0), BoneControl.BoneType.UpperBody, false, Vector3.left * x);
            Transform lowerArm = bone(upperArm, "LowerArm" + side, new Vector3(6 * x, 0, 0), BoneControl.BoneType.UpperBody, false, Vector3.left * x);
            lowerArm.gameObject.AddComponent<SpringJoint>().connectedBody = upperArm.GetComponent<Rigidbody>();
            // Weapons sit under Secondary Bones, which has no Rigidbody, so bone adds a joint with
            // no connected body; the next line connects it to the forearm.
            Transform weapon = bone(secondary, "Weapon" + side, lowerArm.position + new Vector3(6 * x, 0, 0), BoneControl.BoneType.Weapon, false, Vector3.left * x);
            weapon.GetComponent<CharacterJoint>().connectedBody = lowerArm.GetComponent<Rigidbody>();
            weapon.gameObject.AddComponent<SpringJoint>().connectedBody = lowerArm.GetComponent<Rigidbody>();
        }
        // Weapon_R exists only after the loop, so Projectile is placed last, 6 above it.
        SceneBuilder.Part(secondary, "Projectile", secondary.Find("Weapon_R").position + new Vector3(0, 6, 0));
        SceneBuilder.Part(prefab.transform, "Mesh", Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
        return prefab;
    }

    private static Transform bone(Transform parent, string name, Vector3 localPosition, BoneControl.BoneType type, bool vital, Vector3 jointNormal)
    {
        Transform t = SceneBuilder.Part(parent, name, localPosition);
        t.gameObject.AddComponent<Rigidbody>();
        BoneControl bc = t.gameObject.AddComponent<BoneControl>();
        bc.boneType = type;
        bc.isVital = vital;
        bc.jointNormal = jointNormal;
        Rigidbody parentRb = parent.GetComponent<Rigidbody>();
        // A Weapon always gets a joint, even when its parent has no Rigidbody, so Build can
        // connect it afterwards.
        if (parentRb != null || type == BoneControl.BoneType.Weapon)
        {
            t.gameObject.AddComponent<CharacterJoint>().connectedBody = parentRb;
        }
        return t;
    }

    private static void robe(Transform bone, Transform pair, Vector3 normal)
    {
        BoneControl bc = bone.GetComponent<BoneControl>();
        bc.robePairBone = pair;
        bc.robeNormal = normal;
    }
}
