/*
 * Binds the item editor's settings controls to the item project and the preview armature. Stat and
 * angle controls write their rounded values into itemProject and then call saveToHistory. The Load
 * methods push the project's values back into the controls without firing their events, and apply
 * the stored angles to the armature directly. The bone, layer and joint selectors share
 * curBoneIndex, curLayerIndex, curJointIndex, joints and the show-all-layers flag. SetBone
 * rebuilds the joint list and then calls SetJoint, so the joint dropdown index always refers to
 * the current bone's list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class ItemCreator : MonoBehaviour
{
    /// <summary>
    /// Reads both draw sliders into curSmooth and curGlow as whole bytes and shows them on the
    /// handle labels, e.g. a slider at 12.6 gives 13. With resetToZero the sliders are set without
    /// notify, so their own change handlers do not run and only this method updates the values.
    /// </summary>
    public void SetSmoothAndGlow(bool resetToZero = false)
    {
        Slider smoothSlider = currentStepTransform.Find("Panels/Draw/Smooth Slider").GetComponent<Slider>();
        Slider glowSlider = currentStepTransform.Find("Panels/Draw/Glow Slider").GetComponent<Slider>();

        if (resetToZero)
        {
            smoothSlider.SetValueWithoutNotify(0f);
            glowSlider.SetValueWithoutNotify(0f);
        }

        curSmooth = (byte)Mathf.RoundToInt(smoothSlider.value);
        curGlow = (byte)Mathf.RoundToInt(glowSlider.value);

        smoothSlider.transform.Find("Handle Slide Area/Handle/Text").GetComponent<TextMeshProUGUI>().text = curSmooth.ToString();
        glowSlider.transform.Find("Handle Slide Area/Handle/Text").GetComponent<TextMeshProUGUI>().text = curGlow.ToString();
    }

    //SET HEALTH, MASS, MELEE & RANGED DAMAGE, and RANGED KNOCKBACK from Slider
    public void SetHealth(GameObject uiObject)
    {
        // Mathf.RoundToInt rounds halves to the even number, so 2.5 stores 2 and 3.5 stores 4.
        // Each stat setter below follows the same round-then-saveToHistory pattern.
        itemProject.stats.maxHealth = Mathf.RoundToInt(uiObject.GetComponent<Slider>().value);
        saveToHistory();
    }

    public void SetMass(GameObject uiObject)
    {
        itemProject.stats.mass = Mathf.RoundToInt(uiObject.GetComponent<Slider>().value);

        saveToHistory();
    }

    public void SetMeleeDamage(GameObject uiObject)
    {
        itemProject.stats.meleeDamage = Mathf.RoundToInt(uiObject.GetComponent<Slider>().value);
        saveToHistory();
    }

    public void SetRangedDamage(GameObject uiObject)
    {
        itemProject.stats.rangedDamage = Mathf.RoundToInt(uiObject.GetComponent<Slider>().value);
        saveToHistory();
    }

    public void SetFiringKnockback(GameObject uiObject)
    {
        itemProject.stats.firingKnockback = Mathf.RoundToInt(uiObject.GetComponent<Slider>().value);
        saveToHistory();
    }

    public void SetProjectileSpeed(GameObject uiObject)
    {
        itemProject.stats.projectileSpeed = Mathf.RoundToInt(uiObject.GetComponent<Slider>().value);
        saveToHistory();
    }

    public void SetReloadTime(GameObject uiObject)
    {
        itemProject.stats.reloadTime = Mathf.RoundToInt(uiObject.GetComponent<Slider>().value);
        saveToHistory();
    }

    public void LoadRanged()
    {
        // The cast needs the current project to be a WeaponProject. The enums are cast to dropdown
        // indices, so each enum's order must match its dropdown's option order.
        WeaponProject weaponProject = (WeaponProject)itemProject;
        currentPanelTransform.Find("Ranged_Toggle").GetComponent<Toggle>().SetIsOnWithoutNotify(weaponProject.isRanged);
        currentPanelTransform.Find("Projectile_Settings/ProjectileType_Dropdown").GetComponent<TMP_Dropdown>().SetValueWithoutNotify((int)weaponProject.projectileType);
        currentPanelTransform.Find("Projectile_Settings/FiringStyle_Dropdown").GetComponent<TMP_Dropdown>().SetValueWithoutNotify((int)weaponProject.firingStyle);
        currentPanelTransform.Find("Projectile_Settings/ShowProjectile_Toggle").GetComponent<Toggle>().SetIsOnWithoutNotify(weaponProject.showProjectile);
    }

    public void LoadJointRotations()
    {
        // Sliders are filled with SetValueWithoutNotify, so UpdateRotArm, SetRotArm and the weapon
        // handlers do not fire and nothing goes into history. For that reason the armature is
        // rotated directly at the end. SetSliderHandleText is called because the handle labels are
        // not refreshed by the silent set.
        WeaponProject weaponProject = (WeaponProject)itemProject;
        Slider currentSlider = null;

        currentPanelTransform.Find("TwoHanded_Toggle").GetComponent<Toggle>().SetIsOnWithoutNotify(weaponProject.isTwoHanded);

        currentSlider = currentPanelTransform.Find("Arm_R/UpperArmRDefaultAngle_Slider").GetComponent<Slider>();
        currentSlider.SetValueWithoutNotify(weaponProject.upperArmRDefaultRot);
        currentSlider.GetComponent<SliderControl>().SetSliderHandleText();

        currentSlider = currentPanelTransform.Find("Arm_R/LowerArmRDefaultAngle_Slider").GetComponent<Slider>();
        currentSlider.SetValueWithoutNotify(weaponProject.lowerArmRDefaultRot);
        currentSlider.GetComponent<SliderControl>().SetSliderHandleText();

        currentSlider = currentPanelTransform.Find("Arm_L/UpperArmLDefaultAngle_Slider").GetComponent<Slider>();
        currentSlider.SetValueWithoutNotify(weaponProject.upperArmLDefaultRot);
        currentSlider.GetComponent<SliderControl>().SetSliderHandleText();

        currentSlider = currentPanelTransform.Find("Arm_L/LowerArmLDefaultAngle_Slider").GetComponent<Slider>();
        currentSlider.SetValueWithoutNotify(weaponProject.lowerArmLDefaultRot);
        currentSlider.GetComponent<SliderControl>().SetSliderHandleText();

        currentSlider = currentPanelTransform.Find("Weapon/MinimumAngle_Slider").GetComponent<Slider>();
        currentSlider.SetValueWithoutNotify(weaponProject.weaponMinRot);
        currentSlider.GetComponent<SliderControl>().SetSliderHandleText();
        // The limit line is moved to the handle's x position so it marks the stored minimum; the
        // maximum line below is placed the same way.
        RectTransform lineRectTransform = currentSlider.transform.parent.Find("MinimumAngle_Line").GetComponent<RectTransform>();
        lineRectTransform.position = new Vector3(currentSlider.transform.Find("Handle Slide Area/Handle").GetComponent<RectTransform>().position.x, lineRectTransform.position.y, lineRectTransform.position.z);

        currentSlider = currentPanelTransform.Find("Weapon/MaximumAngle_Slider").GetComponent<Slider>();
        currentSlider.SetValueWithoutNotify(weaponProject.weaponMaxRot);
        currentSlider.GetComponent<SliderControl>().SetSliderHandleText();
        lineRectTransform = currentSlider.transform.parent.Find("MaximumAngle_Line").GetComponent<RectTransform>();
        lineRectTransform.position = new Vector3(currentSlider.transform.Find("Handle Slide Area/Handle").GetComponent<RectTransform>().position.x, lineRectTransform.position.y, lineRectTransform.position.z);

        currentSlider = currentPanelTransform.Find("Weapon/DefaultAngle_Slider").GetComponent<Slider>();
        currentSlider.SetValueWithoutNotify(weaponProject.weaponDefaultRot);
        currentSlider.GetComponent<SliderControl>().SetSliderHandleText();

        // Right-arm angles are negated and left-arm angles are not, so one slider value mirrors
        // across the body: 30 gives y = -30 on UpperArm_R and 30 on UpperArm_L. The weapon bone,
        // bones[0], takes the negated default angle.
        armature.transform.Find("Chest/UpperArm_R").localEulerAngles = new Vector3(0f, weaponProject.upperArmRDefaultRot * -1f, 0f);
        armature.transform.Find("Chest/UpperArm_R/LowerArm_R").localEulerAngles = new Vector3(0f, weaponProject.lowerArmRDefaultRot * -1f, 0f);
        armature.transform.Find("Chest/UpperArm_L").localEulerAngles = new Vector3(0f, weaponProject.upperArmLDefaultRot, 0f);
        armature.transform.Find("Chest/UpperArm_L/LowerArm_L").localEulerAngles = new Vector3(0f, weaponProject.lowerArmLDefaultRot, 0f);
        bones[0].localEulerAngles = new Vector3(0f, weaponProject.weaponDefaultRot * -1f, 0f);
    }

    public void ResetJointRotations()
    {
        // GetComponentsInChildren includes the first child itself, so that root and every
        // transform below it get the identity rotation.
        foreach (Transform child in armature.GetChild(0).GetComponentsInChildren<Transform>())
        {
            child.localRotation = Quaternion.identity;
        }
    }

    public void SetBone()
    {
        // The key is filled with the armature name and a joint name to look up the localised body
        // part label.
        const string BODY_PART_STRINGKEY = "<BodyPart_{0}_{1}>";

        // The guard skips hiding when curBoneIndex is not a valid index yet. Otherwise the
        // previously selected bone is hidden on every layer. The projectile bone's mesh is also
        // hidden when the weapon is set not to show it.
        if (curBoneIndex < bones.Length)
        {
            for(int layerIndex = 0; layerIndex < layerCount; layerIndex++)
            {
                toggleBone(curBoneIndex, layerIndex, false);
            }

            if(bones[curBoneIndex].name == "Projectile" && !((WeaponProject)itemProject).showProjectile)
            {
                // Meshes appear to be grouped per bone, layerCount entries each, so curBoneIndex *
                // layerCount is that bone's first entry: with 3 layers, bone 2 gives index 6.
                meshes[curBoneIndex * layerCount].gameObject.SetActive(false);
            }
        }

        curBoneIndex = boneDropdown.value;
        meshes[curBoneIndex * layerCount].gameObject.SetActive(true);
        Transform bone = bones[curBoneIndex];

        int jointCount = bone.childCount;

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

        // joints and the dropdown options are built in step, so dropdown index i names joints[i].
        // SetJoint relies on this.
        joints = new List<string>();

        // The parent is offered as a joint except for bone 0 of a non-weapon item. For weapons,
        // bone 0 also lists its parent.
        if(curBoneIndex > 0 || curItemType == ItemType.Weapon)
        {
            joints.Add(bone.parent.name);
            string boneNameKey = string.Format(BODY_PART_STRINGKEY, armatureName, joints[joints.Count - 1]);
            string localisedBoneName = LanguageDatabase.instance.GetStringFromKey(boneNameKey);
            options.Add(new TMP_Dropdown.OptionData(localisedBoneName));
        }
       
        for (int jointIndex = 0; jointIndex < jointCount; jointIndex++)
        {
            // Only children carrying a Rigidbody count as joints; other child transforms are
            // skipped.
            if (bone.GetChild(jointIndex).GetComponent<Rigidbody>() != null)
            {
                joints.Add(bone.GetChild(jointIndex).name);
                string boneNameKey = string.Format(BODY_PART_STRINGKEY, armatureName, joints[joints.Count - 1]);
                string localisedBoneName = LanguageDatabase.instance.GetStringFromKey(boneNameKey);
                options.Add(new TMP_Dropdown.OptionData(localisedBoneName));
            }
        }

        jointDropdown.options = options;
        // Resetting the value to 0 before SetJoint keeps the index inside the new, possibly
        // shorter, options list.
        jointDropdown.value = 0;
        SetJoint();

        // The new bone is shown on the current layer, or on every layer when showAllLayers is set.
        for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
        {
            if (layerIndex == curLayerIndex || showAllLayers)
            {
                toggleBone(curBoneIndex, layerIndex, true);
            }
        }

        Transform limbSymmetryToggleObject = currentPanelTransform.Find("LimbSymmetry_Toggle");

        bool showLimbSymmetry = false;

        // The limb symmetry toggle is offered only for armor in the Draw panel, on bones whose
        // names mark a side. Hiding it also switches limbSymmetry off, so mirroring cannot stay
        // active on a bone that has no side.
        if(curItemType == ItemType.Armor && currentPanelTransform.name == "Draw")
        {
            showLimbSymmetry = bone.name.EndsWith("_L") || bone.name.EndsWith("_R") || bone.name.Contains("_L_") || bone.name.Contains("_R_");
        }
        else
        {
            showLimbSymmetry = false;
        }

        if (!showLimbSymmetry)
        {
            limbSymmetryToggleObject.GetComponent<Toggle>().SetIsOnWithoutNotify(false);
            limbSymmetry = false;
        }
        
        toggleCanvasGroup(limbSymmetryToggleObject.GetComponent<CanvasGroup>(), showLimbSymmetry);

        recalculateVoxelSymmetryOrigin();

        if(curTool == Tool.Move)
        {
            SetTool();
        }
    }

    public void SetLayer(GameObject uiObject = null)
    {
        // With show-all-layers on, the old layer stays visible, so only the newly selected layer
        // is switched on below.
        if (!showAllLayers) //don't disable previous bone if toggle is on
        {
            toggleBone(curBoneIndex, curLayerIndex, false);
        }
          
        if (uiObject != null)
        {
            // Layer toggles are named from 1, so toggle "2" selects layer index 1. Only a toggle
            // that is on changes the layer; one reporting off leaves it as it is.
            if (uiObject.GetComponent<Toggle>().isOn) curLayerIndex = int.Parse(uiObject.name) - 1;
        }
        else //to call when a new model is loaded
        {
            // With no caller control, the toggle for the current layer is switched on so the group
            // matches curLayerIndex.
            currentPanelTransform.Find("Layer_ToggleGroup/" + (curLayerIndex + 1)).GetComponent<Toggle>().isOn = true;
        }
         
        toggleBone(curBoneIndex, curLayerIndex, true);

        recalculateVoxelSymmetryOrigin();

        if (curTool == Tool.Move)
        {
            SetTool();
        }
    }

    public void ToggleShowAllLayers(GameObject uiObject)
    {
        // The flag is read by SetBone and SetLayer when they decide which layers of the bone to
        // show.
        showAllLayers = uiObject.GetComponent<Toggle>().isOn;
        showCurBoneOnly();
    }

    public void SetJoint()
    {
        // The selected joint name is looked up in bones, so curJointIndex is an index into bones,
        // or -1 if no bone has that name.
        curJointIndex = Array.FindIndex(bones, x => x.name == joints[jointDropdown.value]);
    }

    private int findSymmetricalBoneIndex(int boneIndex)
    {
        int symmetricalBoneIndex = -1;
        string boneName = bones[boneIndex].name;
        string symmetricalBoneName = "";

        // Suffixes are checked before infixes, and left before right. Replace swaps every
        // occurrence in the name, e.g. "Hand_L" becomes "Hand_R".
        if (boneName.EndsWith("_L"))
        {
            symmetricalBoneName = boneName.Replace("_L", "_R");
        }
        else if (boneName.EndsWith("_R"))
        {
            symmetricalBoneName = boneName.Replace("_R", "_L");
        }
        else if (boneName.Contains("_L_"))
        {
            symmetricalBoneName = boneName.Replace("_L_", "_R_");
        }
        else if (boneName.Contains("_R_"))
        {
            symmetricalBoneName = boneName.Replace("_R_", "_L_");
        }

        symmetricalBoneIndex = Array.FindIndex(bones, x => x.name == symmetricalBoneName);

        // When no bone has the mirrored name, the bone's own index is returned, so callers always
        // get a usable index.
        if(symmetricalBoneIndex == -1)
        {
            symmetricalBoneIndex = boneIndex;
        }

        return symmetricalBoneIndex;
    }

    public void ToggleLimbSymmetry(GameObject uiObject)
    {
        limbSymmetry = uiObject.GetComponent<Toggle>().isOn;
    }

    public void ToggleVoxelSymmetry(GameObject uiObject)
    {
        // The toggle's name chooses the axis; toggles with any other name change nothing.
        switch (uiObject.name)
        {
            case "X":
                voxelSymmetryX = uiObject.GetComponent<Toggle>().isOn;
                break;

            case "Y":
                voxelSymmetryY = uiObject.GetComponent<Toggle>().isOn;
                break;

            case "Z":
                voxelSymmetryZ = uiObject.GetComponent<Toggle>().isOn;
                break;
        }
    }

    private void disableVoxelSymmetry()
    {
        Transform voxelSymmetryObject = currentPanelTransform.Find("VoxelSymmetry_Toggles");
        // Toggles are cleared without notify and the flags are reset here, so the UI and the
        // symmetry state stay in agreement.
        voxelSymmetryObject.Find("X").GetComponent<Toggle>().SetIsOnWithoutNotify(false);
        voxelSymmetryObject.Find("Y").GetComponent<Toggle>().SetIsOnWithoutNotify(false);
        voxelSymmetryObject.Find("Z").GetComponent<Toggle>().SetIsOnWithoutNotify(false);

        voxelSymmetryX = false;
        voxelSymmetryY = false;
        voxelSymmetryZ = false;
    }

    public void ToggleIsTwoHanded(GameObject uiObject)
    {
        bool twoHanded = uiObject.GetComponent<Toggle>().isOn;
        WeaponProject weaponProject = (WeaponProject)itemProject;
        weaponProject.isTwoHanded = twoHanded;

        // The left-arm controls are enabled only for two-handed weapons.
        toggleCanvasGroup(uiObject.transform.parent.Find("Arm_L").GetComponent<CanvasGroup>(), twoHanded);

        if (!twoHanded)
        {
            // Left-arm angles are zeroed in the project before the panel reload, so anything
            // reloaded from the project shows 0.
            weaponProject.upperArmLDefaultRot = 0f;
            weaponProject.lowerArmLDefaultRot = 0f;

            reloadCurrentPanel();
        }

        saveToHistory();
    }

    //animate bones off this as no GC is generated
    public void UpdateRotArm(GameObject uiObject)
    {
        // Only rotates the armature; the project and history are left alone, which SetRotArm takes
        // care of. The value is snapped to a whole degree inside the slider's own range first.
        Slider currentSlider = uiObject.GetComponent<Slider>();

        int minAngle = Mathf.RoundToInt(currentSlider.minValue);
        int maxAngle = Mathf.RoundToInt(currentSlider.maxValue);

        currentSlider.value = Mathf.Clamp(Mathf.RoundToInt(currentSlider.value), minAngle, maxAngle);

        Transform bone = null;
        Vector3 rotation = Vector3.zero;

        switch (uiObject.name)
        {
            case "UpperArmRDefaultAngle_Slider":
                bone = armature.transform.Find("Chest/UpperArm_R");
                rotation = bone.localEulerAngles;
                rotation.y = currentSlider.value * -1f;
                break;

            case "UpperArmLDefaultAngle_Slider":
                bone = armature.transform.Find("Chest/UpperArm_L");
                rotation = bone.localEulerAngles;
                rotation.y = currentSlider.value;
                break;

            case "LowerArmRDefaultAngle_Slider":
                bone = armature.transform.Find("Chest/UpperArm_R/LowerArm_R");
                rotation = bone.localEulerAngles;
                rotation.y = currentSlider.value * -1f;
                break;

            case "LowerArmLDefaultAngle_Slider":
                bone = armature.transform.Find("Chest/UpperArm_L/LowerArm_L");
                rotation = bone.localEulerAngles;
                rotation.y = currentSlider.value;
                break;

            default:
                Debug.LogError("Bone not found: " + uiObject.transform.parent.name);
                break;
        }

        bone.localEulerAngles = rotation;
    }

    public void SetRotArm(GameObject uiObject)
    {
        Slider currentSlider = uiObject.GetComponent<Slider>();
        WeaponProject weaponProject = (WeaponProject)itemProject;

        // Stores the raw slider value under the angle named by the slider, then records the change
        // in history. It applies no rounding of its own, so it relies on UpdateRotArm having
        // already snapped the value.
        switch (uiObject.name)
        {
            case "UpperArmRDefaultAngle_Slider":
                weaponProject.upperArmRDefaultRot = currentSlider.value;
                break;

            case "UpperArmLDefaultAngle_Slider":
                weaponProject.upperArmLDefaultRot = currentSlider.value;
                break;

            case "LowerArmRDefaultAngle_Slider":
                weaponProject.lowerArmRDefaultRot = currentSlider.value;
                break;

            case "LowerArmLDefaultAngle_Slider":
                weaponProject.lowerArmLDefaultRot = currentSlider.value;
                break;

            default:
                Debug.LogError("Bone not found: " + uiObject.transform.parent.name);
                break;
        }

        saveToHistory();
    }

    public void UpdateRotWeapon(GameObject uiObject)
    {
        Slider currentMinSlider = uiObject.transform.parent.Find("MinimumAngle_Slider").GetComponent<Slider>();
        Slider currentMaxSlider = uiObject.transform.parent.Find("MaximumAngle_Slider").GetComponent<Slider>();
        Slider currentDefaultSlider = uiObject.transform.parent.Find("DefaultAngle_Slider").GetComponent<Slider>();
        Slider currentSlider = uiObject.GetComponent<Slider>();
        RectTransform handleRectTransform = uiObject.transform.Find("Handle Slide Area/Handle").GetComponent<RectTransform>();
        RectTransform lineRectTransform;

        // The limits are read before any clamping. Each limit is kept on its side of the other:
        // min stays between the slider's minimum and the current max, and max between the current
        // min and the slider's maximum.
        int minAngle = Mathf.RoundToInt(uiObject.transform.parent.Find("MinimumAngle_Slider").GetComponent<Slider>().value);
        int maxAngle = Mathf.RoundToInt(uiObject.transform.parent.Find("MaximumAngle_Slider").GetComponent<Slider>().value);

        switch (uiObject.name)
        {
            case "MinimumAngle_Slider":
                currentMinSlider.value = Mathf.Clamp(Mathf.RoundToInt(currentMinSlider.value), Mathf.RoundToInt(currentMinSlider.minValue), maxAngle);

                lineRectTransform = uiObject.transform.parent.Find("MinimumAngle_Line").GetComponent<RectTransform>();
                lineRectTransform.position = new Vector3(handleRectTransform.position.x, lineRectTransform.position.y, lineRectTransform.position.z);
                break;

            case "MaximumAngle_Slider":
                currentMaxSlider.value = Mathf.Clamp(Mathf.RoundToInt(currentMaxSlider.value), minAngle, Mathf.RoundToInt(currentMaxSlider.maxValue));
                
                lineRectTransform = uiObject.transform.parent.Find("MaximumAngle_Line").GetComponent <RectTransform>();
                lineRectTransform.position = new Vector3(handleRectTransform.position.x, lineRectTransform.position.y, lineRectTransform.position.z);
                break;

            case "DefaultAngle_Slider":
                break;

            default:
                Debug.LogError("Invalid slider: " + uiObject.name);
                break;
        }

        //clamp default rotation
        currentDefaultSlider.value = Mathf.Clamp(Mathf.RoundToInt(currentDefaultSlider.value), minAngle, maxAngle);

        Transform bone = bones[0];
        Vector3 rotation = bone.localEulerAngles;
        rotation.y = currentDefaultSlider.value * -1f;
        bone.localEulerAngles = rotation;
    }

    public void SetRotWeapon(GameObject uiObject)
    {
        Slider currentMinSlider = uiObject.transform.parent.Find("MinimumAngle_Slider").GetComponent<Slider>();
        Slider currentMaxSlider = uiObject.transform.parent.Find("MaximumAngle_Slider").GetComponent<Slider>();
        Slider currentDefaultSlider = uiObject.transform.parent.Find("DefaultAngle_Slider").GetComponent<Slider>();
        Slider currentSlider = uiObject.GetComponent<Slider>();
        RectTransform handleRectTransform = uiObject.transform.Find("Handle Slide Area/Handle").GetComponent<RectTransform>();

        WeaponProject weaponProject = (WeaponProject)itemProject;
        // All three weapon angles are stored together whichever slider changed, so the project
        // matches the clamped sliders. The bone is rotated again before history is saved.
        weaponProject.weaponDefaultRot = currentDefaultSlider.value;
        weaponProject.weaponMinRot = currentMinSlider.value;
        weaponProject.weaponMaxRot = currentMaxSlider.value;

        Transform bone = bones[0];
        Vector3 rotation = bone.localEulerAngles;
        rotation.y = currentDefaultSlider.value * -1f;
        bone.localEulerAngles = rotation;

        saveToHistory();
    }

    public void SetFilename()
    {
        // SetFilename and LoadFilename copy the input field and the filename field in opposite
        // directions.
        TMP_InputField currentInputField = currentStepTransform.Find("Filename_Input").GetComponent<TMP_InputField>();
        filename = currentInputField.text;
    }

    public void LoadFilename()
    {
        TMP_InputField currentInputField = currentStepTransform.Find("Filename_Input").GetComponent<TMP_InputField>();
        currentInputField.text = filename;
    }

    public static bool IsFileNameValid(string fileName)
    {
        char[] fileNameCharArray = fileName.ToCharArray();
        // IsNullOrWhiteSpace is checked first, so with && the character indexing is never reached
        // for an empty or blank name. Names with a leading or trailing space, or with characters
        // the platform forbids in file names, are rejected.
        return !string.IsNullOrWhiteSpace(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) == -1 && fileNameCharArray[0] != ' ' && fileNameCharArray[fileNameCharArray.Length - 1] != ' ';
    }

    //ran every time characters are edited
    public void ValidateItemName(GameObject uiObject)
    {
        TMP_InputField currentInputField = uiObject.GetComponent<TMP_InputField>();
        CanvasGroup saveButtonCanvasGroup = uiObject.transform.parent.Find("Save_Button").GetComponent<CanvasGroup>();
        CanvasGroup exportButtonCanvasGroup = uiObject.transform.parent.Find("Export_Button").GetComponent<CanvasGroup>();
        CanvasGroup uploadToWorkshopButtonCanvasGroup = uiObject.transform.parent.Find("UploadToWorkshop_Button").GetComponent<CanvasGroup>();
        string itemName = currentInputField.text;
        bool isNameValid = IsFileNameValid(itemName);
        List<string> existingNames = null;

        // Unless the official-item debug toggle is on, names already used by official items of
        // this armature are refused. Only official entries are collected, so reusing the name of a
        // non-official item still passes.
        if (!GameObject.Find("UI").transform.Find("Canvas/DebugMode_Toggle/OfficialItem_Toggle").GetComponent<Toggle>().isOn)
        {
            if (curItemType == ItemType.Armor)
            {
                existingNames = ItemDatabase.instance.armorDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.armorDictionary[armatureName][x].isOfficialItem).ToList();
            }
            else
            {
                existingNames = ItemDatabase.instance.weaponDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.weaponDictionary[armatureName][x].isOfficialItem).ToList();
            }

            if (existingNames.Contains(itemName))
            {
                isNameValid = false;
            }
        }

        // All three action buttons follow the same result, so none of them can act on a rejected
        // name.
        toggleCanvasGroup(saveButtonCanvasGroup, isNameValid);
        toggleCanvasGroup(exportButtonCanvasGroup, isNameValid);
        toggleCanvasGroup(uploadToWorkshopButtonCanvasGroup, isNameValid);
    }
}
