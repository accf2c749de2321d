using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battle HUD on the UI root. Clones its templates for player markers, damage numbers and reload
/// circles, and keeps markers and circles over their fighters and weapons in screen space each
/// frame. Expected hierarchy, templates inactive:
/// UI (UIControl)
///   Canvas
///     PauseMenuControl (PauseMenuControl, AudioSource)
///     PlayerMarkers/PlayerMarker_Template (Image, tinted with the team colour)
///       SlowmoMeter (Image)
///       FreezeWeaponMeter (Image)
///     DamageText (the damage text canvas)
///       DamageText_Template (TextMeshProUGUI, FloatingText)
///     ReloadCircles/ReloadCircle_Template (Image)
/// </summary>
public class UIControl : MonoBehaviour
{
    public static UIControl instance;

    private bool initialized;
    private GameObject playerMarkerTemplate;
    private GameObject damageTextTemplate;
    private GameObject reloadCircleTemplate;
    private Transform damageTextCanvas;
    private Dictionary<CharacterControl, GameObject> playerMarkers;
    private List<Rigidbody> reloadCircleRbs;
    private List<Image> reloadCircles;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Markers float above each fighter's box (half-extent 2.5 × sizeMult, as CameraControl
    /// frames them); reload circles sit on their weapon's rigidbody. A circle whose weapon is gone
    /// is destroyed with it.
    /// </summary>
    void LateUpdate()
    {
        if (initialized && CameraControl.IsInitialized())
        {
            Camera cam = CameraControl.instance.GetCamera();

            foreach (KeyValuePair<CharacterControl, GameObject> marker in playerMarkers)
            {
                if (marker.Value.activeSelf)
                {
                    Vector3 markerPos = marker.Key.GetRootRbPos() + Vector3.up * 2.5f * marker.Key.loadout.sizeMult;
                    Vector3 screenPos = cam.WorldToScreenPoint(markerPos);
                    screenPos.z = 0;
                    marker.Value.transform.position = screenPos;
                }
            }

            for (int i = 0; i < reloadCircles.Count; i++)
            {
                if (reloadCircleRbs[i] == null)
                {
                    Destroy(reloadCircles[i].gameObject);
                    reloadCircleRbs.RemoveAt(i);
                    reloadCircles.RemoveAt(i);
                    i--;
                }
                else if (reloadCircles[i].gameObject.activeSelf)
                {
                    Vector3 screenPos = cam.WorldToScreenPoint(reloadCircleRbs[i].position);
                    screenPos.z = 0;
                    reloadCircles[i].transform.position = screenPos;
                }
            }
        }
    }

    public void Initialize()
    {
        if (!initialized)
        {
            playerMarkerTemplate = transform.Find("Canvas/PlayerMarkers/PlayerMarker_Template").gameObject;
            damageTextTemplate = transform.Find("Canvas/DamageText/DamageText_Template").gameObject;
            reloadCircleTemplate = transform.Find("Canvas/ReloadCircles/ReloadCircle_Template").gameObject;
            damageTextCanvas = transform.Find("Canvas/DamageText");
            playerMarkers = new Dictionary<CharacterControl, GameObject>();
            reloadCircleRbs = new List<Rigidbody>();
            reloadCircles = new List<Image>();
            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    public void SpawnPlayerMarker(CharacterControl character)
    {
        GameObject marker = Instantiate(playerMarkerTemplate, playerMarkerTemplate.transform.parent);
        marker.name = "PlayerMarker_" + playerMarkers.Count;
        marker.GetComponent<Image>().color = BattleControl.teamColors[character.loadout.teamNum];
        marker.SetActive(true);
        playerMarkers.Add(character, marker);
    }

    public void GetPlayerMarkerMeters(CharacterControl character, out Image slowmoMeter, out Image freezeWeaponMeter)
    {
        Transform marker = playerMarkers[character].transform;
        slowmoMeter = marker.Find("SlowmoMeter").GetComponent<Image>();
        freezeWeaponMeter = marker.Find("FreezeWeaponMeter").GetComponent<Image>();
    }

    public void HidePlayerMarker(CharacterControl character)
    {
        playerMarkers[character].SetActive(false);
    }

    /// <summary>
    /// The text is placed at the world position; FloatingText reads it in Start and projects it to
    /// the screen from then on.
    /// </summary>
    public void SpawnDamageText(int damage, Vector3 worldPos, Color color)
    {
        GameObject damageText = Instantiate(damageTextTemplate, damageTextCanvas);
        damageText.transform.position = worldPos;
        TextMeshProUGUI tmp = damageText.GetComponent<TextMeshProUGUI>();
        tmp.text = damage.ToString();
        tmp.color = color;
        damageText.SetActive(true);
    }

    public Image SpawnReloadCircle(Rigidbody weaponRb)
    {
        GameObject reloadCircle = Instantiate(reloadCircleTemplate, reloadCircleTemplate.transform.parent);
        reloadCircle.SetActive(true);
        Image reloadCircleImage = reloadCircle.GetComponent<Image>();
        reloadCircleRbs.Add(weaponRb);
        reloadCircles.Add(reloadCircleImage);
        return reloadCircleImage;
    }

    public Transform GetDamageTextCanvas()
    {
        return damageTextCanvas;
    }
}
