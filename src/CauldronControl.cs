/*
 * Drives a stage cauldron through a repeating cycle of waiting, charging and release. After a
 * random wait of 4 to 7 seconds, it spends 2 seconds fading a merged glow mesh from a transparent
 * default colour toward a chosen potion colour while ramping up the upward force on a charge
 * particle effect. On release it plays that colour's explosion effect and launches a copy of the
 * matching potion. It then resets its timers and picks a new colour. The same index selects the
 * colour, its charge effect, its explosion effect and its potion template, so the child lists must
 * line up with colorList.
 */
using System.Collections.Generic;
using UnityEngine;

public class CauldronControl : MonoBehaviour
{
    /// <summary>
    /// The zero alpha makes the glow start invisible; alpha fades up to 255 along with the hue.
    /// </summary>
    private Color32 defaultColor = new Color32(142, 142, 118, 0);
    private Color32[] colorList = new Color32[] { new Color32(228, 0, 88, 255),     //red
                                                  new Color32(0, 168, 0, 255),      //green
                                                  new Color32(60, 188, 252, 255),   //blue
                                                  new Color32(128, 0, 240, 255),    //magenta
                                                  new Color32(255, 255, 255, 255)   //white
                                                };
    private Mesh glowMesh;
    /// <summary>
    /// Holds one colour per glow vertex; initialize fills it with 8 entries to match the 8 merged
    /// vertices.
    /// </summary>
    private List<Color32> curColor;
    private float lerpDuration = 2.0f;
    private float lerpTimer;
    private float potionCooldownMin = 4.0f;
    private float potionCooldownMax = 7.0f;
    private float potionTimer;
    private float maxParticleForce = 4.0f;
    /// <summary>
    /// A value of -1 before the first pick means no index is excluded by pickRandomPotionIndex.
    /// </summary>
    private int potionIndex = -1;
    private GameObject chargeEffectGO;
    private GameObject explosionEffectGO;
    private ParticleSystem.ForceOverLifetimeModule chargeEffectForce;
    private float potionLaunchForce = 15.0f;
    private int maxPotionCount = 10;
    private List<GameObject> potionList;
    private bool initialized;

    private void Start()
    {
        // The cauldron only runs when a GameObject named BattleControl exists; otherwise it stays
        // idle.
        if (GameObject.Find("BattleControl") != null)
        {
            initialize();
        }
    }

    private void Update()
    {
        if (initialized)
        {
            if (potionTimer > 0)
            {
                potionTimer -= Time.deltaTime;
            }
            else
            {
                if (lerpTimer > 0)     //is charging
                {
                    if (!chargeEffectGO.activeSelf)
                    {
                        // The force is reset before the effect is shown, so a new charge does not
                        // start at the previous charge's peak force.
                        chargeEffectForce.y = 0f;
                        chargeEffectGO.SetActive(true);
                        chargeEffectGO.GetComponent<ParticleSystem>().Play();
                    }
                    lerpTimer -= Time.deltaTime;

                    // This goes from 0 to 1 over the charge. For example, with 0.5 of 2 seconds
                    // left the value is 0.75, and the red channel becomes 142 + (228 − 142) ×
                    // 0.75, or about 206.
                    float lerpPercent = 1f - (lerpTimer / lerpDuration);
                    Color32 lerpColor = Color32.Lerp(defaultColor, colorList[potionIndex], lerpPercent);
                    for (int i = 0; i < curColor.Count; i++)
                    {
                        curColor[i] = lerpColor;
                    }
                    glowMesh.SetColors(curColor);
                    // The module value writes straight through to the particle system, so setting
                    // y is enough to change its force.
                    chargeEffectForce.y = lerpPercent * maxParticleForce;
                }
                else
                {
                    explosionEffectGO = transform.Find("ExplosionEffects").GetChild(potionIndex).gameObject;
                    explosionEffectGO.SetActive(true);
                    explosionEffectGO.GetComponent<ParticleSystem>().Play();
                    chargeEffectGO.SetActive(false);
                    spawnPotion(potionIndex);
                    potionTimer = Random.Range(potionCooldownMin, potionCooldownMax);
                    lerpTimer = lerpDuration;
                    for (int i = 0; i < curColor.Count; i++)
                    {
                        curColor[i] = defaultColor;
                    }
                    glowMesh.SetColors(curColor);

                    // The next colour and its charge effect are chosen right away, so they are
                    // ready when the next wait ends.
                    potionIndex = pickRandomPotionIndex();
                    chargeEffectGO = transform.Find("ChargeEffects").GetChild(potionIndex).gameObject;
                    chargeEffectForce = chargeEffectGO.transform.Find("Particles").GetComponent<ParticleSystem>().forceOverLifetime;
                }

            }
        }
    }

    private void initialize()
    {
        curColor = new List<Color32>();
        for (int i = 0; i < 8; i++)
        {
            curColor.Add(defaultColor);
        }
        Mesh topMesh = transform.Find("Glow_Top").GetComponent<MeshFilter>().sharedMesh;
        Mesh frontMesh = transform.Find("Glow_Front").GetComponent<MeshFilter>().sharedMesh;
        glowMesh = new Mesh();
        glowMesh.MarkDynamic();

        List<Vector3> vertexList = new List<Vector3>(topMesh.vertices);
        vertexList.AddRange(frontMesh.vertices);
        Matrix4x4 matrix = transform.Find("Glow_Top").localToWorldMatrix;
        // The loops assume each glow quad has exactly 4 vertices and 6 indices. Each quad's
        // vertices are converted by its own matrix so that both share one space.
        for (int i = 0; i < 4; i++)
        {
            vertexList[i] = matrix.MultiplyPoint3x4(vertexList[i]);
        }
        matrix = transform.Find("Glow_Front").localToWorldMatrix;
        for (int i = 4; i < 8; i++)
        {
            vertexList[i] = matrix.MultiplyPoint3x4(vertexList[i]);
        }
        glowMesh.SetVertices(vertexList);
        List<int> indexList = new List<int>(topMesh.triangles);
        indexList.AddRange(frontMesh.triangles);
        // The front quad's indices are shifted by 4 because its vertices follow the top quad's
        // four in the merged list.
        for (int i = 6; i < indexList.Count; i++)
        {
            indexList[i] += 4;
        }
        glowMesh.SetTriangles(indexList, 0);
        glowMesh.SetColors(curColor);

        glowMesh.RecalculateBounds();
        glowMesh.RecalculateNormals();
        glowMesh.RecalculateTangents();

        GameObject go = new GameObject("Glow")
        {
            layer = LayerMask.NameToLayer("Background"),
            transform = { localPosition = Vector3.zero, localRotation = Quaternion.identity, localScale = Vector3.one, parent = transform }
        };

        go.AddComponent<MeshFilter>().sharedMesh = glowMesh;
        // The material is read from Glow_Top before that object is destroyed below.
        go.AddComponent<MeshRenderer>().sharedMaterial = transform.Find("Glow_Top").GetComponent<MeshRenderer>().sharedMaterial;

        Destroy(transform.Find("Glow_Top").gameObject);
        Destroy(transform.Find("Glow_Front").gameObject);

        potionTimer = Random.Range(potionCooldownMin, potionCooldownMax);
        lerpTimer = lerpDuration;

        potionIndex = pickRandomPotionIndex();
        chargeEffectGO = transform.Find("ChargeEffects").GetChild(potionIndex).gameObject;
        chargeEffectForce = chargeEffectGO.transform.Find("Particles").GetComponent<ParticleSystem>().forceOverLifetime;

        potionList = new List<GameObject>(maxPotionCount);

        initialized = true;
    }

    private int pickRandomPotionIndex()
    {
        List<int> tempIndexList = new List<int>();
        for (int i = 0; i < colorList.Length; i++)
        {
            // Excluding index 2 and the current index leaves 3 candidates, or 4 on the first pick
            // when potionIndex is -1.
            if (i != potionIndex && i != 2)     //skip current color and blue
            {
                tempIndexList.Add(i);
            }
        }

        int randomIndex = Random.Range(0, tempIndexList.Count);
        return tempIndexList[randomIndex];
    }

    private void spawnPotion(int potionIndex)
    {
        GameObject newPotion = Instantiate(transform.Find("Potions").GetChild(potionIndex).gameObject, transform);
        newPotion.SetActive(true);
        newPotion.transform.position = transform.Find("PotionSpawnPos").position;
        // The potion is spawned under the cauldron and then detached, so it moves freely in the
        // world.
        newPotion.transform.parent = null;
        Rigidbody newPotionRb = newPotion.GetComponent<Rigidbody>();
        // The launch direction is at most 45° from vertical. For example, x = 1 normalizes to
        // (0.707, 0.707), which at force 15 and a size multiplier of 1 gives about 10.6 per axis.
        newPotionRb.velocity = new Vector3(Random.Range(-1f, 1f), 1f, 0f).normalized * potionLaunchForce * StageControl.GetCurSizeMult();
        newPotionRb.angularVelocity = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
        AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.Cauldron, newPotion.transform.position, true, 1f, true, false);

        // Potions destroyed elsewhere become null here and are pruned first. The loop runs
        // backward so each removal does not shift entries it has not checked yet.
        if (potionList.Count >= maxPotionCount)
        {
            //check not null
            for (int i = potionList.Count - 1; i >= 0; i--)
            {
                if (potionList[i] == null)
                {
                    potionList.RemoveAt(i);
                }
            }

            //if too many potions, delete the first (oldest) one
            if (potionList.Count == maxPotionCount)
            {
                // Removing the oldest entry before adding the new one keeps the list at no more
                // than 10 potions.
                if (potionList[0] != null)
                {
                    Destroy(potionList[0]);
                }
                potionList.RemoveAt(0);
            }
        }

        //add potion to list
        potionList.Add(newPotion);
    }
}
