using UnityEngine;

/*
    RangedWeaponControl

    Note:
        This class pertains to everything related to ranged weapons. A brief 
        overview can be seen below through class functions.
 */
public class RangedWeaponControl : MonoBehaviour
{
    public CharacterControl character;

    bool canFire = true;
    float cooldown = 0.5f;

    GameObject projectile = null;

    bool initialized;

    float curCooldown;
    Vector3 bowstringPos;

    // Start is called before the first frame update
    void Start()
    {

    }

    private void FixedUpdate()
    {
        // The cooldown only runs in a battle that is not paused.
        if (initialized && BattleControl.instance != null && !BattleControl.instance.paused)
        {
            if (!canFire && curCooldown < cooldown)
            {
                // Counted in fixed steps, so half a second is 25 steps at a 0.02 s step.
                curCooldown += Time.fixedDeltaTime;
                if (curCooldown >= cooldown)
                {
                    curCooldown = 0f;
                    reload();
                    canFire = true;
                }
            }
        }
    }

    /*
     * Instantiates the required projectile object on the bowstring and puts it in the correct position. The
     * private function setupProjectile() sets up its material.
     */
    public void Initialize(CharacterControl character, GameObject projectile, Material mat, Vector4 uvOffset)
    {
        if (!initialized)
        {
            this.character = character;
            // The template is first made under Bowstring so it takes its position, then moved to
            // this object and scaled down by the bow's world scale to keep its size.
            this.projectile = Instantiate(projectile, transform.Find("Bowstring"));
            this.projectile.transform.localPosition = Vector3.zero;
            this.projectile.transform.localEulerAngles = new Vector3(0f, 90f, -90f);
            this.projectile.transform.localScale /= transform.lossyScale.x;
            this.projectile.transform.parent = transform;
            setupProjectile(mat, uvOffset);

            // The bowstring's start position is stored so reload can put it back.
            bowstringPos = transform.Find("Bowstring").localPosition;

            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    /*
     * Determines if it can fire or not, and fires if it can. Instantiates a projectile game object, 
     * moves it under the character's projectiles, then determines the angle it should be rotated.
     */
    public void Fire()
    {
        if (canFire)
        {
            canFire = false;

            // Each shot copies the template here, then moves it under the character's Projectiles
            // object.
            GameObject thisArrow = Instantiate(projectile, transform);
            thisArrow.transform.parent = character.transform.Find("Projectiles");
            Vector3 arrowDirection = thisArrow.transform.right;
            // Unless the arrow points mostly along z, the z part is dropped so it flies in the x-y
            // plane, then it is rolled at random.
            if (Mathf.Abs(arrowDirection.z) <= 0.8f)
            {
                arrowDirection.z = 0;
                thisArrow.transform.right = arrowDirection.normalized;
                thisArrow.transform.RotateAround(thisArrow.transform.position, thisArrow.transform.right, Random.Range(0f, 180f));
            }
        }
    }

    //Sets up the projectile's material
    private void setupProjectile(Material mat, Vector4 uvOffset)
    {
        projectile.AddComponent<MeshControl>().SetUV(mat, uvOffset);
    }

    private void reload()
    {
        transform.Find("Bowstring").localPosition = bowstringPos;
        // Expects a child named "Projectile" and shows it again when the cooldown ends.
        transform.Find("Projectile").gameObject.SetActive(true);
    }
}
