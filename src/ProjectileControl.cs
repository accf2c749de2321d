/*
 * Drives one fired projectile from launch to its first impact. The caller sets data with SetData,
 * the velocity with SetDirection, then calls Initialize; from then each physics step forces the
 * Rigidbody to that fixed velocity. The first collision ends flight: trail, particle and outline
 * children are removed, bone hits go to BattleControl while other hits play a surface sound, and
 * the projectile type decides what follows. Sharp ones stick to what they hit or bounce off
 * another projectile, blunt ones bounce away, and magic ones burst and are destroyed.
 */
using UnityEngine;

public class ProjectileControl : MonoBehaviour
{
    public CharacterControl character;
    public Stats stats;
    public ItemCreator.ProjectileType projectileType;
    public ItemCreator.FiringStyle firingStyle;
    public Vector3 firingDirection;
    public float projectileWidth;

    bool initialized;
    bool isActiveProjectile;
    Vector3 curVelocity = Vector3.zero;
    Rigidbody rb;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetData(CharacterControl character, Stats stats, ItemCreator.ProjectileType projectileType, ItemCreator.FiringStyle firingStyle, Vector3 firingDirection, float projectileWidth)
    {
        this.character = character;
        this.stats = stats;
        this.projectileType = projectileType;
        this.firingStyle = firingStyle;
        this.firingDirection = firingDirection;
        this.projectileWidth = projectileWidth;
    }

    public void SetDirection(Vector3 newDirection)
    {
        // Reads stats, so SetData must run first; the direction is not normalized, so its length
        // scales the speed, e.g. (1,0,0) with projectileSpeed 20 gives (20,0,0).
        curVelocity = newDirection * stats.projectileSpeed;
    }

    public void Initialize()
    {
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
        isActiveProjectile = true;

        initialized = true;
    }

    private void FixedUpdate()
    {
        if (initialized && isActiveProjectile)
        {
            // Overwriting the velocity every step keeps a straight, constant-speed path that
            // gravity and drag cannot bend.
            rb.velocity = curVelocity;
        }
    }

    private void OnCollisionEnter(Collision collision)
    { 
        //stops this code from being triggered by children of the projectile colliding
        if (initialized && isActiveProjectile)
        {
            // Cleared first so later contacts skip this block, and so FixedUpdate stops overriding
            // the bounce velocity set below.
            isActiveProjectile = false;
            GameObject collided = collision.gameObject;
            ContactPoint contact = collision.contacts[0];

            if (transform.Find("Trail") != null)
            {
                Destroy(transform.Find("Trail").gameObject);
            }
            if (transform.Find("ParticleEffect") != null)
            {
                Destroy(transform.Find("ParticleEffect").gameObject);
            }
            // The outlines are destroyed without a null check, so each projectile prefab needs
            // both children.
            Destroy(transform.Find("InnerOutline").gameObject);
            Destroy(transform.Find("OuterOutline").gameObject);

            // Only bone hits reach combat handling, passing the owner character; any other surface
            // just plays a sound for the type.
            if (collided.GetComponent<BoneControl>() != null)
            {
                BattleControl.instance.HandleProjectileCollision(character, this, collision);
            }
            else
            {
                if (projectileType == ItemCreator.ProjectileType.Sharp)
                {
                    AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileSharpHitGround, transform.position, true, 1f);
                }
                else if (projectileType == ItemCreator.ProjectileType.Blunt)
                {
                    AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileBluntHitGround, transform.position, true, 1f);
                }
                else if (projectileType == ItemCreator.ProjectileType.Magic)
                {
                    AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileMagicHit, transform.position, true, 1f);
                }
            }

            //sticks to the ground/body part
            if (projectileType == ItemCreator.ProjectileType.Sharp)
            {
                //bounce off of another sharp projectile :)
                if (collided.GetComponent<ProjectileControl>() != null)
                {
                    BoxCollider[] colliders = GetComponents<BoxCollider>();

                    //maybe this is helpful for preventing extra collision triggers, as opposite how other projectiles stop triggering
                    foreach (BoxCollider col in colliders)
                    {
                        col.enabled = !col.enabled;
                    }
                    // Reflect mirrors the travel direction about the contact normal, e.g. (1,0,0)
                    // against normal (-1,0,0) gives (-1,0,0); turning about the new right axis
                    // then spins the projectile around its length without changing that direction.
                    transform.right = Vector3.Reflect(curVelocity.normalized, collision.contacts[0].normal);
                    Vector3 newDir = transform.right;
                    float randomAngle = Random.Range(0f, 360f);
                    transform.RotateAround(transform.position, transform.right, randomAngle);

                    // The bounce keeps a fifth of the speed, so 20 becomes 4; clearing constraints
                    // undoes the rotation freeze from Initialize so the random spin of up to 50
                    // per axis can apply.
                    rb.velocity = newDir * curVelocity.magnitude * 0.2f;
                    rb.constraints = RigidbodyConstraints.None;
                    rb.angularVelocity = new Vector3(Random.value * 100f - 50f, Random.value * 100f - 50f, Random.value * 100f - 50f);
                }
                else
                {
                    // Parenting makes the projectile follow whatever it hit, and removing the
                    // Rigidbody and colliders leaves it as an inert attached mesh.
                    transform.parent = collided.transform;
                    Destroy(rb);
                    BoxCollider[] colliders = GetComponents<BoxCollider>();
                    foreach (BoxCollider col in colliders)
                    {
                        Destroy(col);
                    }
                }
            }
            else if (projectileType == ItemCreator.ProjectileType.Blunt)
            {
                BoxCollider[] colliders = GetComponents<BoxCollider>();

                //maybe this is helpful for preventing extra collision triggers, as opposite how other projectiles stop triggering
                foreach (BoxCollider col in colliders)
                {
                    col.enabled = !col.enabled;
                }
                // Same reflection and random spin as the sharp bounce.
                transform.right = Vector3.Reflect(curVelocity.normalized, collision.contacts[0].normal);
                Vector3 newDir = transform.right;
                float randomAngle = Random.Range(0f, 360f);
                transform.RotateAround(transform.position, transform.right, randomAngle);

                // The dust is placed projectileWidth out along the normal from the contact and
                // scaled by that width.
                ParticleControl.instance.SpawnParticle("Environment/DustCircleBright", contact.point + contact.normal * projectileWidth, contact.normal, Vector3.one * projectileWidth);

                rb.velocity = newDir * curVelocity.magnitude * 0.2f;
                rb.constraints = RigidbodyConstraints.None;
                rb.angularVelocity = new Vector3(Random.value * 100f - 50f, Random.value * 100f - 50f, Random.value * 100f - 50f);
            }
            else if (projectileType == ItemCreator.ProjectileType.Magic)
            {
                ParticleControl.instance.SpawnParticle("Combat/Explosion/SparkleExplosionPurple", transform.position, contact.normal, Vector3.one * projectileWidth);

                Destroy(gameObject);
            }
        }
    }
}
