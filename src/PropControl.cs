using UnityEngine;

/*
    PropControl

    Note:
        Props are hittable items in the battle. Here, all this script does is
        ignore collisions with its parent object in case its a dynamic object.
 */

public class PropControl : MonoBehaviour
{
    public enum PropType
    {
        None,
        Wood,
        Metal
    }
    public PropType propType;

    // Start is called before the first frame update
    void Start()
    {
        // Needs a parent; when it has a Rigidbody, every collider pair between prop and parent is
        // ignored so they don't push each other.
        if (transform.parent.GetComponent<Rigidbody>() != null)
        {
            BoxCollider[] cols = gameObject.GetComponents<BoxCollider>();
            BoxCollider[] parentCols = transform.parent.gameObject.GetComponents<BoxCollider>();

            for (int i = 0; i < cols.Length; i++)
            {
                for (int n = 0; n < parentCols.Length; n++)
                {
                    Physics.IgnoreCollision(cols[i], parentCols[n], true);
                }
            }
        }
    }

    /// <summary>
    /// Plays a break sound by material when a joint on this object breaks; None plays nothing.
    /// </summary>
    private void OnJointBreak(float breakForce)
    {
        switch(propType)
        {
            case PropType.Wood:
                AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.WoodBreak, transform.position, true, 1f);
            break;

            case PropType.Metal:
                AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.MetalBreak, transform.position, true, 1f);
            break;



        }
    }
}
