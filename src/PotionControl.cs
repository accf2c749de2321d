/*
 * Turns a potion into an effect on the character whose bone touches it. On the first contact from
 * a living character's bone it plays a pickup sound, replaces any PotionEffect of the same type
 * with a fresh one, spawns a copy of its ExplosionEffect child and destroys itself.
 */
using System;
using UnityEngine;

public class PotionControl : MonoBehaviour
{
    public enum PotionType
    {
        Red,
        Green,
        Blue,
        Purple,
        White
    }

    public PotionType potionType;
    bool pickedUp;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!pickedUp)
        {
            BoneControl bone = collision.gameObject.GetComponent<BoneControl>();
            if (bone != null)
            {
                GameObject character = bone.GetCharacter().gameObject;
                if (character.GetComponent<CharacterControl>().GetIsAlive())
                {
                    // Set before anything else so further contacts arriving before Destroy takes
                    // effect at frame end are ignored.
                    pickedUp = true;

                    AudioControl.instance.PlaySoundEffect(
                        AudioControl.SoundEffectType.PotionPickup, transform.position, true, 1f);

                    // The cast maps by position, since both enums list the same five names in the
                    // same order; removing the old effect first restarts the timer instead of
                    // stacking two.
                    PotionEffect preExistingEffect = Array.Find(character.GetComponents<PotionEffect>(), x => x.potionType == (PotionEffect.PotionType)potionType);
                    if (preExistingEffect != null)
                    {
                        preExistingEffect.RemoveEffect();
                    }
                    PotionEffect potionLogic = character.AddComponent<PotionEffect>();
                    potionLogic.potionType = (PotionEffect.PotionType)potionType;
                    potionLogic.ApplyEffect();

                    Transform explosionEffectTemplate = transform.Find("ExplosionEffect");
                    // The copy has no parent, so it outlives the potion; lossyScale keeps its
                    // world size.
                    GameObject explosionEffect = Instantiate(explosionEffectTemplate.gameObject);
                    explosionEffect.transform.position = explosionEffectTemplate.position;
                    explosionEffect.transform.localScale = explosionEffectTemplate.lossyScale;
                    explosionEffect.SetActive(true);

                    Destroy(gameObject);
                }
            }
        }
    }
}
