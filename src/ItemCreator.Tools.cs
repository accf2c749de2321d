/*
 * Editing tools for the voxel item editor: it applies the selected tool across a box of grid
 * cells, shifts a bone's voxel layer when the Move handle is dragged while restricted voxels hold
 * their place, turns handle drags into weapon-trail and projectile-collider corners, and adds,
 * removes, shows or dims bones. Voxels live in itemProject.voxelDictionaries, keyed by bone name
 * and then by layer index, and each bone owns layerCount consecutive entries in meshes. Because of
 * that, bones, meshDatas, meshes and boneOptions have to grow and shrink together. Handle drags
 * change state without saving, and history is recorded when a handle is released or a setting
 * changes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

partial class ItemCreator
{
    #region Tools which modify starting/ending position and actually change voxel dictionaries

    /// <summary>
    /// Applies curTool to every grid cell in the box spanned by the two corners, with both ends
    /// included. appliedVoxels records the visited cells: a position already in it is skipped, and
    /// every position handled is added to it. Within one use of that dictionary each cell gets the
    /// tool at most once, which stops the Robe and EditPermission toggles from flipping a cell back
    /// on a repeated pass.
    /// </summary>
    private void applyToolToSelection(Vector3Int startPos, Vector3Int endPos, int boneIndex, int layerIndex, int jointIndex, Dictionary<Vector3Int, VoxelData> appliedVoxels)
    {
        // Calculate in min/max int grid positions
        int xMin = Mathf.Min(startPos.x, endPos.x), xMax = Mathf.Max(startPos.x, endPos.x);
        // Taking min and max per axis lets the corners come in any order. Example: start (3,0,5)
        // and end (1,2,5) give x 1..3, y 0..2 and z 5..5, so 3*3*1 = 9 cells.
        int yMin = Mathf.Min(startPos.y, endPos.y), yMax = Mathf.Max(startPos.y, endPos.y);
        int zMin = Mathf.Min(startPos.z, endPos.z), zMax = Mathf.Max(startPos.z, endPos.z);

        // Run voxel creation code from x, y, z coordinates calculated from these positions (min->max)
        Vector3Int curPos;
        VoxelData checkVoxel = null;

        for (int x = xMin; x <= xMax; x++)
        {
            for (int y = yMin; y <= yMax; y++)
            {
                for (int z = zMin; z <= zMax; z++)
                {
                    curPos = new Vector3Int(x, y, z);

                    if (appliedVoxels.ContainsKey(curPos))
                    {
                        continue;
                    }

                    // The lookup reads the bone's dictionary at curLayerIndex. On a miss
                    // TryGetValue sets checkVoxel to null, which every case below tests, so the
                    // voxel found for the previous cell never carries over.
                    itemProject.voxelDictionaries[bones[boneIndex].name][curLayerIndex].TryGetValue(curPos, out checkVoxel);
                    // The color is rebuilt from curColor, curSmooth and curGlow for each cell,
                    // though only Add and Paint use it.
                    ColorData tempColorData = new ColorData(curColor, curSmooth, curGlow);

                    switch (curTool)
                    {
                        // Add fills only empty cells, while every other tool acts only on an
                        // existing voxel and passes over empty cells.
                        case Tool.Add:
                            if (checkVoxel == null)
                            {
                                addVoxel(curPos, tempColorData, boneIndex, layerIndex, -1, VoxelData.EditPermissions.Full, false);
                            }
                            break;
                        case Tool.Delete:
                            if (checkVoxel != null)
                            {
                                deleteVoxel(checkVoxel, boneIndex, layerIndex, false);
                            }
                            break;
                        case Tool.Paint:
                            if (checkVoxel != null)
                            {
                                paintVoxel(checkVoxel, tempColorData, boneIndex, false);
                            }
                            break;
                        case Tool.Joint:
                            if (checkVoxel != null)
                            {
                                setVoxelJointIndex(checkVoxel, boneIndex, layerIndex, jointIndex, false);
                            }
                            break;
                        case Tool.Eyedrop:
                            if (checkVoxel != null)
                            {
                                eyedropVoxel(checkVoxel, boneIndex);
                            }
                            break;
                        case Tool.Robe:
                            if (checkVoxel != null)
                            {
                                // The new robe flag is the inverse of this voxel's own flag, so in
                                // a mixed selection each voxel is flipped rather than all being
                                // set alike.
                                toggleVoxelIsRobe(checkVoxel, !checkVoxel.isRobe, boneIndex, layerIndex, false);
                            }
                            break;
                        case Tool.EditPermission:
                            if (checkVoxel != null)
                            {
                                // One minus the underlying value turns 0 into 1 and 1 into 0,
                                // swapping the voxel between the two permission values with those
                                // numbers.
                                toggleVoxelEditPermissions(checkVoxel, (VoxelData.EditPermissions)(1 - (int)checkVoxel.editPermissions));
                            }
                            break;
                    }
                    // The stored value is the voxel found before the tool ran, which is null for
                    // empty or newly added cells; the skip check above reads only the key.
                    appliedVoxels.Add(curPos, checkVoxel);
                }
            }
        }
    }

    /// <summary>
    /// Reacts to a drag of one of the two handles, choosing what to do from the handle's name and
    /// the name of the open panel (Draw, Weapon or Projectile). Any other handle or panel name does
    /// nothing.
    /// </summary>
    private void handleMoved(GameObject go)
    {
        Transform handle = go.transform;

        if (go.name == "HandleA")
        {
            if (currentPanelTransform.name == "Draw")
            {
                // With the Move tool in the Draw panel, HandleB is the reference point and HandleA
                // is the one dragged. The offset between them, rounded per axis, is how far the
                // current bone's current layer moves.
                if (curTool == Tool.Move)
                {
                    Transform handleB = this.transform.Find("HandleB");
                    var handleAPos = handle.position;
                    var handleBPos = handleB.position;

                    var difference = handleAPos - handleBPos;
                    // Example: HandleA at (2.6, 0, -0.4) and HandleB at (0, 0, 0) round to an
                    // offset of (3, 0, 0). An offset that rounds to zero still calls moveVoxels
                    // with (0, 0, 0).
                    Vector3Int posDifference = new Vector3Int(Mathf.RoundToInt(difference.x), Mathf.RoundToInt(difference.y), Mathf.RoundToInt(difference.z));
                    moveVoxels(curBoneIndex, curLayerIndex, posDifference);
                    if (limbSymmetry)
                    {
                        int symBoneIndex = findSymmetricalBoneIndex(curBoneIndex);
                        // The symmetric bone moves by the offset mirrored across x, so (3, 0, 1)
                        // becomes (-3, 0, 1). It uses the same curLayerIndex.
                        Vector3Int posDifferenceFlipped = posDifference; posDifferenceFlipped.x *= -1;
                        moveVoxels(symBoneIndex, curLayerIndex, posDifferenceFlipped);
                    }

                    // Moving HandleB by the whole voxels applied turns the next handleMoved call
                    // into a delta from here, so one drag does not apply the same offset twice.
                    // The sub-voxel remainder is kept, so a slow drag still moves the voxels.
                    handleB.position = handleBPos + posDifference;
                }
            }
            else if (currentPanelTransform.name == "Weapon")
            {
                // In the Weapon panel HandleA sets the trail start. The raw position is stored,
                // and only the three text fields show it rounded to whole numbers.
                WeaponProject weaponProject = (WeaponProject)itemProject;
                Transform weaponTrailSettings = currentPanelTransform.Find("WeaponTrail_Settings/HandleStartPos");
                weaponProject.trailStartPos = handle.position;
                weaponTrailSettings.Find("PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.trailStartPos.x).ToString();
                weaponTrailSettings.Find("PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.trailStartPos.y).ToString();
                weaponTrailSettings.Find("PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.trailStartPos.z).ToString();
            }
            else if (currentPanelTransform.name == "Projectile")
            {
                WeaponProject weaponProject = (WeaponProject)itemProject;
                Transform projectileSettings = currentPanelTransform.Find("Projectile_Settings/HandleStartPos");

                Vector3 handlePos = handle.position;
                // Per axis, if the dragged start rounds to the same whole number as the collider
                // end, it is pushed one unit further toward the side of the end it was on before,
                // so the two no longer round equal on that axis. Example: old start x 2, end x 5,
                // handle dragged to x 5.3; 5 equals 5 and 2 < 5, so x becomes 4.3.
                for (int i = 0; i < 3; i++)
                    if (Mathf.RoundToInt(handlePos[i]) == Mathf.RoundToInt(weaponProject.projectileColliderEndPos[i]))
                    {
                        if (weaponProject.projectileColliderStartPos[i] >= weaponProject.projectileColliderEndPos[i])
                            handlePos[i]++;
                        else
                            handlePos[i]--;
                    }

                // Writing the adjusted position back snaps the visible handle to the corner that
                // is actually stored.
                handle.position = handlePos;
                weaponProject.projectileColliderStartPos = handlePos;

                projectileSettings.Find("PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.projectileColliderStartPos.x).ToString();
                projectileSettings.Find("PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.projectileColliderStartPos.y).ToString();
                projectileSettings.Find("PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.projectileColliderStartPos.z).ToString();
            }
        }
        else if (go.name == "HandleB" && currentPanelTransform.name != "Draw")
        {
            Transform handlePosFields;
            Vector3 handlePos = handle.position;

            if (currentPanelTransform.name == "Weapon")
            {
                WeaponProject weaponProject = (WeaponProject)itemProject;
                handlePosFields = currentPanelTransform.Find("WeaponTrail_Settings/HandleEndPos");
                // The trail end follows the same rules as the trail start: the raw position is
                // kept and the fields show it rounded.
                weaponProject.trailEndPos = handle.position;

                handlePosFields.Find("PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.trailEndPos.x).ToString();
                handlePosFields.Find("PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.trailEndPos.y).ToString();
                handlePosFields.Find("PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.trailEndPos.z).ToString();
            }
            else if (currentPanelTransform.name == "Projectile")
            {
                WeaponProject weaponProject = (WeaponProject)itemProject;
                handlePosFields = currentPanelTransform.Find("Projectile_Settings/HandleEndPos");

                // This mirrors the start rule. An end that rounds equal to the start on an axis is
                // pushed one unit away, on the side of the start it was on before.
                for (int i = 0; i < 3; i++)
                    if (Mathf.RoundToInt(handlePos[i]) == Mathf.RoundToInt(weaponProject.projectileColliderStartPos[i]))
                    {
                        if (weaponProject.projectileColliderEndPos[i] >= weaponProject.projectileColliderStartPos[i])
                            handlePos[i]++;
                        else
                            handlePos[i]--;
                    }

                handle.position = handlePos;
                weaponProject.projectileColliderEndPos = handlePos;

                handlePosFields.Find("PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.projectileColliderEndPos.x).ToString();
                handlePosFields.Find("PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.projectileColliderEndPos.y).ToString();
                handlePosFields.Find("PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(weaponProject.projectileColliderEndPos.z).ToString();
            }
        }
    }

    private void handleReleased(GameObject go)
    {
        // History is recorded once when a handle is let go, not on each handleMoved call during
        // the drag.
        saveToHistory();
    }

    /// <summary>
    /// Shifts the voxels of one bone's layer by direction while voxels with restricted edit
    /// permissions keep their cells. It builds a new dictionary, swaps it in, then validates the
    /// layer and rebuilds the bone's mesh. Every lookup reads the old dictionary, and a uniform
    /// shift never sends two voxels to the same cell, so the result does not depend on the order
    /// voxels are visited.
    /// </summary>
    private void moveVoxels(int boneIndex, int layerIndex, Vector3Int direction)
    {
        string curBoneName = bones[boneIndex].name;
        var curVoxelDictionary = itemProject.voxelDictionaries[curBoneName][layerIndex];
        // The value list is a snapshot, so both loops read the old layer while the new one is
        // being filled.
        List<VoxelData> curVoxelDataList = new List<VoxelData>(curVoxelDictionary.Values);
        Dictionary<Vector3Int, VoxelData> cloneVoxelDictionary = new Dictionary<Vector3Int, VoxelData>();
        VoxelData curVoxelData = null;
        VoxelData checkVoxel = null;
        VoxelData newVoxelData = null;

        // Clone voxels that are not fully editable
        for (int i = 0; i < curVoxelDataList.Count; i++)
        {
            curVoxelData = curVoxelDataList[i];
            // Full voxels are not cloned in this pass, so their old cells end up empty unless
            // something moves into them.
            if (curVoxelData == null || curVoxelData.editPermissions == VoxelData.EditPermissions.Full)
                continue;

            newVoxelData = new VoxelData();
            newVoxelData.pos = curVoxelData.pos;
            // A restricted voxel stays at its own position but drops back to its default color;
            // any paint it carried leaves with the second pass.
            newVoxelData.colorData = curVoxelData.defaultColorData;
            newVoxelData.defaultColorData = curVoxelData.defaultColorData;
            newVoxelData.boneIndex = curVoxelData.boneIndex;
            newVoxelData.jointIndex = curVoxelData.jointIndex;
            newVoxelData.isRobe = curVoxelData.isRobe;
            newVoxelData.editPermissions = curVoxelData.editPermissions;

            // The clone is keyed by the voxel's pos field, so pos must equal the voxel's
            // dictionary key for the two layers to line up.
            cloneVoxelDictionary.Add(curVoxelData.pos, newVoxelData);
        }

        // Move voxels with permissions as normal
        for (int i = 0; i < curVoxelDataList.Count; i++)
        {
            // Example with direction (1,0,0): a Full red voxel at (0,0,0) and an unpainted None
            // voxel at (1,0,0) whose default is blue. Pass one keeps the blue None voxel at
            // (1,0,0). Here the red voxel lands on it and becomes a None voxel colored red with a
            // blue default, the None voxel itself does not move, and (0,0,0) ends up empty.
            curVoxelData = curVoxelDataList[i];
            if (curVoxelData == null)
                continue;

            // Obtain voxel at newPos so we know for easier checks
            Vector3Int newPos = curVoxelData.pos + direction;
            // Resetting to null means a voxel that matches no case adds nothing. A moved Full
            // voxel that lands on an empty or Full cell takes its current color as its new
            // default. One that lands on a restricted cell keeps that cell's default, bone, joint,
            // robe flag and permission, and only its color moves in.
            newVoxelData = null;
            // checkVoxel comes from the old layer, so it shows the target cell before the move
            // even when pass one has already cloned it.
            curVoxelDictionary.TryGetValue(newPos, out checkVoxel);

            // Figure out voxel on old side first
            if (curVoxelData.editPermissions == VoxelData.EditPermissions.Full)
            {
                // If voxel is full, just copy it onto other side
                if (checkVoxel == null || checkVoxel.editPermissions == VoxelData.EditPermissions.Full)    // New voxel is open space or full
                    newVoxelData = new VoxelData()
                    {
                        pos = newPos,
                        colorData = curVoxelData.colorData,
                        defaultColorData = curVoxelData.colorData,
                        boneIndex = curVoxelData.boneIndex,
                        jointIndex = curVoxelData.jointIndex,
                        isRobe = curVoxelData.isRobe,
                        editPermissions = VoxelData.EditPermissions.Full
                    };
                else if (checkVoxel.editPermissions == VoxelData.EditPermissions.PaintOnly)  // If old voxel is paintOnly, just move voxel onto its default position
                    newVoxelData = new VoxelData()
                    {
                        pos = newPos,
                        colorData = curVoxelData.colorData,
                        defaultColorData = checkVoxel.defaultColorData,
                        boneIndex = checkVoxel.boneIndex,
                        jointIndex = checkVoxel.jointIndex,
                        isRobe = checkVoxel.isRobe,
                        editPermissions = VoxelData.EditPermissions.PaintOnly
                    };
                else if (checkVoxel.editPermissions == VoxelData.EditPermissions.None)  // If voxel is fixed, just move voxel onto its default position
                    newVoxelData = new VoxelData()
                    {
                        pos = newPos,
                        colorData = curVoxelData.colorData,
                        defaultColorData = checkVoxel.defaultColorData,
                        boneIndex = checkVoxel.boneIndex,
                        jointIndex = checkVoxel.jointIndex,
                        isRobe = checkVoxel.isRobe,
                        editPermissions = VoxelData.EditPermissions.None
                    };
            }
            else if (curVoxelData.editPermissions == VoxelData.EditPermissions.PaintOnly)
            {
                // If voxel is paintOnly, only move it when its color differs from its default
                if (curVoxelData.colorData != curVoxelData.defaultColorData)
                {
                    // A painted restricted voxel moving onto empty or Full space becomes a Full
                    // voxel that carries both its color and its own default, while its old cell
                    // keeps the default-colored copy from pass one.
                    if (checkVoxel == null || checkVoxel.editPermissions == VoxelData.EditPermissions.Full)    // New voxel is open space or full
                        newVoxelData = new VoxelData()
                        {
                            pos = newPos,
                            colorData = curVoxelData.colorData,
                            defaultColorData = curVoxelData.defaultColorData,
                            boneIndex = curVoxelData.boneIndex,
                            jointIndex = curVoxelData.jointIndex,
                            isRobe = curVoxelData.isRobe,
                            editPermissions = VoxelData.EditPermissions.Full
                        };
                    else if (checkVoxel.editPermissions == VoxelData.EditPermissions.PaintOnly)  // If old voxel is paintOnly, just move voxel onto its default position
                        newVoxelData = new VoxelData()
                        {
                            pos = newPos,
                            colorData = curVoxelData.colorData,
                            defaultColorData = checkVoxel.defaultColorData,
                            boneIndex = checkVoxel.boneIndex,
                            jointIndex = checkVoxel.jointIndex,
                            isRobe = checkVoxel.isRobe,
                            editPermissions = VoxelData.EditPermissions.PaintOnly
                        };
                    else if (checkVoxel.editPermissions == VoxelData.EditPermissions.None)  // If voxel is fixed, just move voxel onto its default position
                        newVoxelData = new VoxelData()
                        {
                            pos = newPos,
                            colorData = curVoxelData.colorData,
                            defaultColorData = checkVoxel.defaultColorData,
                            boneIndex = checkVoxel.boneIndex,
                            jointIndex = checkVoxel.jointIndex,
                            isRobe = checkVoxel.isRobe,
                            editPermissions = VoxelData.EditPermissions.None
                        };
                }
            }
            else if (curVoxelData.editPermissions == VoxelData.EditPermissions.None)
            {
                // If voxel is fixed, only move its color when it differs from its default
                if (curVoxelData.colorData != curVoxelData.defaultColorData)
                {
                    // A painted fixed voxel is handled the same way, so only its paint travels and
                    // it arrives as a Full voxel when the target is empty or Full.
                    if (checkVoxel == null || checkVoxel.editPermissions == VoxelData.EditPermissions.Full)    // New voxel is open space or full
                        newVoxelData = new VoxelData()
                        {
                            pos = newPos,
                            colorData = curVoxelData.colorData,
                            defaultColorData = curVoxelData.defaultColorData,
                            boneIndex = curVoxelData.boneIndex,
                            jointIndex = curVoxelData.jointIndex,
                            isRobe = curVoxelData.isRobe,
                            editPermissions = VoxelData.EditPermissions.Full
                        };
                    else if (checkVoxel.editPermissions == VoxelData.EditPermissions.PaintOnly)  // If old voxel is paintOnly, just move voxel onto its default position
                        newVoxelData = new VoxelData()
                        {
                            pos = newPos,
                            colorData = curVoxelData.colorData,
                            defaultColorData = checkVoxel.defaultColorData,
                            boneIndex = checkVoxel.boneIndex,
                            jointIndex = checkVoxel.jointIndex,
                            isRobe = checkVoxel.isRobe,
                            editPermissions = VoxelData.EditPermissions.PaintOnly
                        };
                    else if (checkVoxel.editPermissions == VoxelData.EditPermissions.None)  // If voxel is fixed, just move voxel onto its default position
                        newVoxelData = new VoxelData()
                        {
                            pos = newPos,
                            colorData = curVoxelData.colorData,
                            defaultColorData = checkVoxel.defaultColorData,
                            boneIndex = checkVoxel.boneIndex,
                            jointIndex = checkVoxel.jointIndex,
                            isRobe = checkVoxel.isRobe,
                            editPermissions = VoxelData.EditPermissions.None
                        };
                }
            }

            if (newVoxelData != null)
            {
                // Since newPos is unique for each source voxel, an existing key here can only be a
                // restricted voxel copied in pass one, which the moved voxel replaces.
                if (cloneVoxelDictionary.ContainsKey(newPos))
                {
                    cloneVoxelDictionary[newPos] = newVoxelData;
                }
                else
                {
                    cloneVoxelDictionary.Add(newPos, newVoxelData);
                }
            }
        }

        // The new dictionary replaces the layer's entry outright, so validation and the mesh
        // rebuild below both work on the moved layer.
        itemProject.voxelDictionaries[curBoneName][layerIndex] = cloneVoxelDictionary;
        ValidateVoxels(boneIndex, layerIndex);
        generateMesh(boneIndex, !showDefaultVoxels, meshDatas, true);
    }
    #endregion


    #region Visualizer functions: Toggling bone visible/rendering settings

    public void ToggleShowWeaponTrail(GameObject uiObject)
    {
        // The toggle's current isOn value is the new setting.
        bool newShow = uiObject.GetComponent<Toggle>().isOn;
        ((WeaponProject)itemProject).showWeaponTrail = newShow;
        // When off, the settings group stays visible but half transparent and ignores input. Both
        // handles are shown or hidden to match.
        toggleCanvasGroup(uiObject.transform.parent.Find("WeaponTrail_Settings").GetComponent<CanvasGroup>(), newShow);
        this.transform.Find("HandleA").gameObject.SetActive(newShow);
        this.transform.Find("HandleB").gameObject.SetActive(newShow);
        saveToHistory();
    }

    public void ToggleIsRangedWeapon(GameObject uiObject)
    {
        bool newShow = uiObject.GetComponent<Toggle>().isOn;
        WeaponProject wp = (WeaponProject)itemProject;
        wp.isRanged = newShow;
        // The same two handles serve the projectile collider, so turning ranged on or off shows or
        // hides them as well.
        toggleCanvasGroup(uiObject.transform.parent.Find("Projectile_Settings").GetComponent<CanvasGroup>(), newShow);

        this.transform.Find("HandleA").gameObject.SetActive(newShow);
        this.transform.Find("HandleB").gameObject.SetActive(newShow);

        if (newShow)
        {
            // Turning ranged on adds a Projectile bone and asks it to spawn a starting cube when
            // it has no voxels yet.
            addProjectileBone(true);
            // meshes[meshes.Length - layerCount] is layer 0 of the newest bone, which relies on
            // addProjectileBone having just appended layerCount meshes.
            Bounds projectileBounds = meshes[meshes.Length - layerCount].GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds;

            // The collider corners start as the min and max of the mesh bounds. Example: center
            // (0,1,0) with extents (0.5,0.5,0.5) gives start (-0.5,0.5,-0.5) and end
            // (0.5,1.5,0.5).
            wp.projectileColliderStartPos = projectileBounds.center - projectileBounds.extents;
            wp.projectileColliderEndPos = projectileBounds.center + projectileBounds.extents;

            for (int i = 0; i < layerCount; i++)
            {
                // Every layer of the new last bone is shown at full brightness.
                toggleBone(bones.Length - 1, i, true);
            }

            reloadCurrentPanel();
        }
        else
        {
            // Turning ranged off removes the bone together with its meshes and voxel dictionary,
            // so turning it on again starts from a fresh cube.
            removeProjectileBone();
        }
        saveToHistory();
    }

    public void ToggleShowProjectile(GameObject uiObject)
    {
        bool newShow = uiObject.GetComponent<Toggle>().isOn;
        ((WeaponProject)itemProject).showProjectile = newShow;
        reloadCurrentPanel();
        saveToHistory();
    }

    public void SetWeaponType(GameObject uiObject)
    {
        ((WeaponProject)itemProject).weaponType = (WeaponType)uiObject.GetComponent<TMP_Dropdown>().value;
        saveToHistory();
    }

    public void SetProjectileType(GameObject uiObject)
    {
        ((WeaponProject)itemProject).projectileType = (ProjectileType)uiObject.GetComponent<TMP_Dropdown>().value;
        saveToHistory();
    }

    public void SetFiringStyle(GameObject uiObject)
    {
        ((WeaponProject)itemProject).firingStyle = (FiringStyle)uiObject.GetComponent<TMP_Dropdown>().value;
        saveToHistory();
    }

    public void SetFiringDirection(GameObject uiObject)
    {
        // A button whose name matches none of the six cases leaves the direction at Vector3.zero,
        // and that zero direction is still saved.
        Vector3 newDirection = Vector3.zero;
        switch (uiObject.name)
        {
            case "X-":
                newDirection = new Vector3(-1, 0, 0);
                break;
            case "X+":
                newDirection = new Vector3(1, 0, 0);
                break;
            case "Y-":
                newDirection = new Vector3(0, -1, 0);
                break;
            case "Y+":
                newDirection = new Vector3(0, 1, 0);
                break;
            case "Z-":
                newDirection = new Vector3(0, 0, -1);
                break;
            case "Z+":
                newDirection = new Vector3(0, 0, 1);
                break;
        }

        ((WeaponProject)itemProject).firingDirection = newDirection;
        saveToHistory();
    }

    private void addProjectileBone(bool spawnCube = false)
    {
        // The new bone is a fresh GameObject that copies the name of the Projectile transform
        // under Secondary Bones.
        Transform projectileTransform = character.Find("Secondary Bones").Find("Projectile");
        Transform newProjectileBone = new GameObject(projectileTransform.name).transform;
        newProjectileBone.position = projectileTransform.position;

        int weaponBoneIndex = Array.FindIndex(bones, x => x.name == "Weapon_R");
        if (weaponBoneIndex >= 0)
        {
            // Parenting keeps the world position copied above, but setting localPosition to zero
            // then puts the bone exactly at the Weapon_R origin.
            newProjectileBone.parent = bones[weaponBoneIndex];
            newProjectileBone.localPosition = Vector3.zero;

            // bones and meshDatas each grow by one, and meshes grows by layerCount, so the layout
            // meshes[bone * layerCount + layer] still holds for the new last bone.
            Array.Resize(ref bones, bones.Length + 1);
            bones[bones.Length - 1] = newProjectileBone;

            Array.Resize(ref meshDatas, meshDatas.Length + 1);

            // Make sure meshes transform is parented to character
            Transform meshesTransform = character.Find("Meshes");
            meshesTransform.parent = character;

            // Add a mesh per layer for the new bone
            Transform newMesh;
            SkinnedMeshRenderer tempSMR;
            for (int i = 0; i < layerCount; i++)
            {
                // Layer 0 is named after the bone and goes under Meshes. Layers 1 and up, such as
                // Projectile_Layer1, are parented to that layer-0 mesh, which the find can locate
                // only because layer 0 is created first in this loop.
                GameObject meshObject = new GameObject(newProjectileBone.name + (i == 0 ? "" : "_Layer" + i));
                newMesh = meshObject.transform;
                newMesh.parent = (i == 0) ? meshesTransform : meshesTransform.Find(newProjectileBone.name);
                newMesh.localPosition = Vector3.zero;
                newMesh.localRotation = Quaternion.identity;
                newMesh.localScale = Vector3.one;
                tempSMR = meshObject.AddComponent<SkinnedMeshRenderer>();
                tempSMR.sharedMaterials = new Material[] { voxelMat, voxelTransparentMat };
                tempSMR.updateWhenOffscreen = true;
                tempSMR.skinnedMotionVectors = false;

                Array.Resize(ref meshes, meshes.Length + 1);
                meshes[meshes.Length - 1] = newMesh;
            }

            if (spawnCube)
            {
                int boneIndex = bones.Length - 1;

                // A cube is spawned only when the project has no Projectile dictionary yet. One
                // empty dictionary is made per layer, and a single white Full voxel is added on
                // layer 0.
                if (!itemProject.voxelDictionaries.ContainsKey(newProjectileBone.name))
                {
                    List<Dictionary<Vector3Int, VoxelData>> newDictList = new List<Dictionary<Vector3Int, VoxelData>>();
                    for (int i = 0; i < layerCount; i++)
                    {
                        newDictList.Add(new Dictionary<Vector3Int, VoxelData>());
                    }
                    itemProject.voxelDictionaries.Add(newProjectileBone.name, newDictList);

                    // The voxel cell is the bone position minus its joint normal, rounded up per
                    // axis. Example: bone at (0.4, 2.0, -1.3) with normal (0, 1, 0) gives (1, 1,
                    // -1).
                    Vector3Int tempVoxelPos = new Vector3Int(Mathf.CeilToInt(bones[boneIndex].position.x - jointNormals[boneIndex].x), Mathf.CeilToInt(bones[boneIndex].position.y - jointNormals[boneIndex].y), Mathf.CeilToInt(bones[boneIndex].position.z - jointNormals[boneIndex].z));
                    ColorData tempColorData = new ColorData(new Color32(255, 255, 255, 255), 0, 0);
                    addVoxel(tempVoxelPos, tempColorData, boneIndex, 0, -1, VoxelData.EditPermissions.Full, false);
                }

                // The mesh is regenerated whenever spawnCube is set, including when voxels already
                // exist from an earlier session.
                generateMesh(boneIndex, false, meshDatas, true);
            }

            string boneNameKey = "<BodyPart_" + armatureName + "_" + newProjectileBone.name + ">";
            string localisedBoneName = LanguageDatabase.instance.GetStringFromKey(boneNameKey);
            // The option is appended last, matching the bone's index at the end of bones, which
            // removeProjectileBone relies on when it removes the option at that index.
            boneOptions.Add(new TMP_Dropdown.OptionData(localisedBoneName));
            return;
        }
        // When Weapon_R is not found, nothing is appended to bones, meshDatas or meshes.
        Debug.LogError("Invalid bone index!");
    }

    private void removeProjectileBone()
    {
        int projectileBoneIndex = Array.FindIndex(bones, x => x.name == "Projectile");
        // Removal happens only when the bone named Projectile is the last entry in bones, which
        // keeps the shrinking of every array from cutting off another bone.
        if (projectileBoneIndex == bones.Length - 1)
        {
            Destroy(bones[projectileBoneIndex].gameObject);
            Array.Resize(ref bones, bones.Length - 1);
            Array.Resize(ref meshDatas, meshDatas.Length - 1);

            // Meshes not re-labeled in a rebuild, so we must destroy all layer's meshes
            for (int i = 0; i < layerCount; i++)
                Destroy(meshes[projectileBoneIndex * layerCount + i].gameObject);
            // Because the bone is last, the meshes destroyed above are exactly the final
            // layerCount entries that this resize cuts off.
            Array.Resize(ref meshes, meshes.Length - layerCount);

            // Dropping the dictionary discards the projectile's voxels, so a later
            // addProjectileBone(true) spawns a new cube.
            itemProject.voxelDictionaries.Remove("Projectile");
            boneOptions.RemoveAt(projectileBoneIndex);
        }
    }

    /// <summary>
    /// Shows or dims one bone-layer pair by moving the bone and its mesh between the Default and
    /// Background layers and swapping between the normal and dim materials. The mesh index is
    /// boneIndex * layerCount + layerIndex; for example, with layerCount 3, bone 2 layer 1 is
    /// meshes[7].
    /// </summary>
    private void toggleBone(int boneIndex, int layerIndex, bool show)
    {
        // Toggles mesh and bone visibility
        SkinnedMeshRenderer smr = meshes[boneIndex * layerCount + layerIndex].GetComponent<SkinnedMeshRenderer>();

        if (show)
        {
            bones[boneIndex].gameObject.layer = LayerMask.NameToLayer("Default");
            smr.gameObject.layer = LayerMask.NameToLayer("Default");
            smr.sharedMaterials = new Material[] { voxelMat, voxelTransparentMat };

            // Only the layer-0 mesh of the projectile is activated or deactivated. Since the
            // higher layers are its children, their visibility follows it.
            if (bones[boneIndex].name == "Projectile")
                meshes[boneIndex * layerCount].gameObject.SetActive(true);
        }
        else
        {
            bones[boneIndex].gameObject.layer = LayerMask.NameToLayer("Background");
            smr.gameObject.layer = LayerMask.NameToLayer("Background");
            smr.sharedMaterials = new Material[] { voxelDimMat, voxelDimTransparentMat };

            // Hide projectile unless it is the current bone or set to be shown
            if (bones[boneIndex].name == "Projectile" && boneIndex != curBoneIndex && !((WeaponProject)itemProject).showProjectile)
                meshes[boneIndex * layerCount].gameObject.SetActive(false);
        }
    }

    private void showCurBoneOnly()
    {
        // The current bone is shown for the current layer, or for all its layers when
        // showAllLayers is set, and every other bone-layer pair is dimmed.
        for (int i = 0; i < bones.Length; i++)
            for (int j = 0; j < layerCount; j++)
                if (i == curBoneIndex && (j == curLayerIndex || showAllLayers))
                    toggleBone(i, j, true);
                else
                    toggleBone(i, j, false);
    }

    private void showAllBones()
    {
        bool passesChecks;
        for (int i = 0; i < bones.Length; i++)
            for (int j = 0; j < layerCount; j++)
            {
                // The projectile is dimmed and its meshes deactivated when showProjectile is off;
                // every other bone is reactivated and shown.
                if (bones[i].name == "Projectile" && !((WeaponProject)itemProject).showProjectile)
                {
                    passesChecks = false;
                    meshes[i * layerCount].gameObject.SetActive(false);
                }
                else
                {
                    passesChecks = true;
                    meshes[i * layerCount].gameObject.SetActive(true);
                }

                toggleBone(i, j, passesChecks);
            }
    }

    private void hideAllBones()
    {
        for (int i = 0; i < bones.Length; i++)
            for (int j = 0; j < layerCount; j++)
            {
                // The hide path of toggleBone never reactivates a mesh, so a projectile
                // deactivated here stays hidden even when it is the current bone.
                if (bones[i].name == "Projectile" && !((WeaponProject)itemProject).showProjectile)
                    meshes[i * layerCount].gameObject.SetActive(false);

                toggleBone(i, j, false);
            }
    }

    private void toggleCanvasGroup(CanvasGroup canvasGroup, bool isEnabled)
    {
        // A disabled group stays half visible, and turning off raycast blocking lets clicks pass
        // through it.
        canvasGroup.alpha = isEnabled ? 1 : 0.5f;
        canvasGroup.interactable = isEnabled;
        canvasGroup.blocksRaycasts = isEnabled;
    }

    #endregion
}
