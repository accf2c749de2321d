/*
 * A timed change to one character, added as a component by the potion pickup code. ApplyEffect
 * must be called after potionType is set: it doubles speed, weapon size or head size for 5
 * seconds, or for White calls DamageBone on every bone with -100, then marks the component
 * running. Update counts the timer down while the battle is unpaused, and RemoveEffect sets the
 * value back to 1 and destroys the component.
 */
using UnityEngine;

public class PotionEffect : MonoBehaviour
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
    CharacterControl charControl;
    float effectTimer;

    bool initialized;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (initialized && !BattleControl.instance.paused)
        {
            effectTimer -= Time.deltaTime;
            if (effectTimer <= 0f)
            {
                RemoveEffect();
            }

            if (!charControl.GetIsAlive())
            {
                // Only this component is destroyed; RemoveEffect is not called, so the multiplier
                // is left as it was.
                Destroy(this);
            }
        }
    }

    public void ApplyEffect()
    {
        charControl = gameObject.GetComponent<CharacterControl>();
        switch (potionType)
        {
            case PotionType.Red:
                charControl.SetSpeedMult(2f);
                effectTimer = 5f;
                break;
            case PotionType.Green:
                charControl.SetWeaponSize(2f);
                effectTimer = 5f;
                break;
            case PotionType.Purple:
                charControl.SetHeadSize(2f);
                effectTimer = 5f;
                break;
            case PotionType.White:
                int boneCount = charControl.GetBones().Length;
                for (int i = 0; i < boneCount; i++)
                {
                    charControl.DamageBone(i, -100, Color.white);
                }
                // White sets no timer, so effectTimer stays 0 and the first unpaused Update
                // removes the component.
                break;
        }
        initialized = true;
    }

    public void RemoveEffect()
    {
        switch (potionType)
        {
            case PotionType.Red:
                charControl.SetSpeedMult(1f);
                break;
            case PotionType.Green:
                charControl.SetWeaponSize(1f);
                break;
            case PotionType.Purple:
                charControl.SetHeadSize(1f);
                break;
            case PotionType.White:
                break;
        }
        Destroy(this);
    }
}
