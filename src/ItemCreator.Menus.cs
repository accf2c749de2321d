/*
 * Builds and drives the item creator's menus: the armature picker, per-armature item grids with
 * tabs, the trait catalogue, the list of traits chosen for the current item, and the weapon trail
 * and projectile handle editing. Menus are rebuilt by cloning template objects found by fixed
 * hierarchy paths, filling the clones from ItemDatabase, ItemTraitDatabase and LanguageDatabase,
 * and then destroying the templates. Selection state lives in shared fields. curItemMenuTab
 * records the open item tab so SwitchItemMenu can restore it. curItemTraitIndex and the active
 * SelectionBars mark the trait slot that SetItemTrait writes into. Edits to itemProject end with
 * saveToHistory, and trait edits rebuild the selected-trait list so its buttons match the data.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Linq;

public partial class ItemCreator : MonoBehaviour
{
    /// <summary>
    /// Zeroes both trail endpoints, moves the HandleA and HandleB children of this object to the
    /// origin, and writes the rounded values ("0") into all six start and end input fields so the
    /// panel matches the data before the state is saved.
    /// </summary>
    public void HideWeaponTrail()
    {
        // The cast requires itemProject to be a WeaponProject at runtime; any other project type
        // throws InvalidCastException here.
        WeaponProject itemProj = (WeaponProject)itemProject;
        itemProj.trailStartPos = Vector3.zero;
        itemProj.trailEndPos = Vector3.zero;
        transform.Find("HandleA").position = itemProj.trailStartPos;
        transform.Find("HandleB").position = itemProj.trailEndPos;

        // The fields are found through currentStepTransform, so the weapon step must be the
        // current step when this runs.
        Transform startHandlePos = currentStepTransform.Find("Panels/Weapon/WeaponTrail_Settings/HandleStartPos");
        startHandlePos.Find("PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(itemProj.trailStartPos.x).ToString();
        startHandlePos.Find("PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(itemProj.trailStartPos.y).ToString();
        startHandlePos.Find("PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(itemProj.trailStartPos.z).ToString();

        Transform endHandlePos = currentStepTransform.Find("Panels/Weapon/WeaponTrail_Settings/HandleEndPos");
        endHandlePos.Find("PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(itemProj.trailEndPos.x).ToString();
        endHandlePos.Find("PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(itemProj.trailEndPos.y).ToString();
        endHandlePos.Find("PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(itemProj.trailEndPos.z).ToString();

        saveToHistory();
    }

    /// <summary>
    /// Reads the X/Y/Z input fields that belong to the dragged handle, moves the handle there, and
    /// stores the position on the project field that matches the open panel. HandleA maps to the
    /// start position and HandleB to the end position. The Weapon panel feeds the trail fields and
    /// the Projectile panel feeds the projectile collider fields.
    /// </summary>
    public void SetHandlePos(GameObject handleGO)
    {
        Transform handlePosFields = null;
        

        // Only the Weapon and Projectile panels with HandleA or HandleB pick a field group; the
        // Find calls further down need handlePosFields to be set, so this must be called only from
        // those panels with those handles.
        if (currentPanelTransform.name == "Weapon")
        {
            if (handleGO.name == "HandleA")
            {
                handlePosFields = currentPanelTransform.Find("WeaponTrail_Settings/HandleStartPos");
            }
            else if (handleGO.name == "HandleB")
            {
                handlePosFields = currentPanelTransform.Find("WeaponTrail_Settings/HandleEndPos");
            }
        }
        else if (currentPanelTransform.name == "Projectile")
        {
            if (handleGO.name == "HandleA")
            {
                handlePosFields = currentPanelTransform.Find("Projectile_Settings/HandleStartPos");
            }
            else if (handleGO.name == "HandleB")
            {
                handlePosFields = currentPanelTransform.Find("Projectile_Settings/HandleEndPos");
            }
        }
        // Int32.Parse accepts an optional sign and surrounding whitespace but throws
        // FormatException on empty text or decimals such as "1.5". Because the field text comes
        // straight from user input, a failed parse leaves the handle and the project unchanged.
        int x = Int32.Parse(handlePosFields.Find("PosX").GetComponent<TMP_InputField>().text);
        int y = Int32.Parse(handlePosFields.Find("PosY").GetComponent<TMP_InputField>().text);
        int z = Int32.Parse(handlePosFields.Find("PosZ").GetComponent<TMP_InputField>().text);

        // The components are whole numbers, so handles always snap to integer grid positions.
        Vector3 newHandlePos = new Vector3(x, y, z);
        handleGO.transform.position = newHandlePos;

        // Projectile collider positions are also stored on WeaponProject, so the same cast
        // requirement as in HideWeaponTrail applies on both panels.
        WeaponProject itemProj = (WeaponProject)itemProject;
        

        if (handleGO.name == "HandleA")
        {
            if (currentPanelTransform.name == "Weapon")
            {
                itemProj.trailStartPos = newHandlePos;
            }
            else if (currentPanelTransform.name == "Projectile")
            {
                itemProj.projectileColliderStartPos = newHandlePos;
            }
        }
        else if (handleGO.name == "HandleB")
        {
            if (currentPanelTransform.name == "Weapon")
            {
                itemProj.trailEndPos = newHandlePos;
            }
            else if (currentPanelTransform.name == "Projectile")
            {
                itemProj.projectileColliderEndPos = newHandlePos;
            }
        }
        

        // Writing the parsed values back normalises the text. For example, an input of "+07"
        // parses to 7 and is shown as "7".
        handlePosFields.Find("PosX").GetComponent<TMP_InputField>().text = x.ToString();
        handlePosFields.Find("PosY").GetComponent<TMP_InputField>().text = y.ToString();
        handlePosFields.Find("PosZ").GetComponent<TMP_InputField>().text = z.ToString();

        saveToHistory();
    }

    /// <summary>
    /// Shows only the child of Item_Menus whose name equals armatureName and hides the rest. It
    /// then reopens a tab inside that menu through SwitchItemTab so the tab highlight and the
    /// scroll content are set again.
    /// </summary>
    public void SwitchItemMenu(string armatureName)
    {
        Transform itemMenusParent = GameObject.Find("UI/Canvas/Startup/Item_Menus").transform;

        foreach (Transform item_menu in itemMenusParent)
        {
            if (item_menu.name == armatureName)
            {
                item_menu.gameObject.SetActive(true);
            }
            else
            {
                item_menu.gameObject.SetActive(false);
            }
        }

        // this is so the item tab for each armature stays when switching characters
        if (armatureName == "Dragon")
        {
            // Dragon always opens on Armor because generateItemMenu hides the Dragon weapon tab,
            // so restoring a Weapon tab there would select a hidden tab.
            SwitchItemTab(itemMenusParent.transform.Find(armatureName + "/Item_Tabs/Armor").gameObject);
        }
        else
        {
            // The tab objects are named after ItemType values by generateItemMenu, so
            // curItemMenuTab.ToString() finds the matching tab by name.
            SwitchItemTab(itemMenusParent.transform.Find(armatureName + "/Item_Tabs/" + curItemMenuTab.ToString()).gameObject);
        }
    }

    /// <summary>
    /// uiObject must be a tab inside an Item_Tabs row whose sibling Item_Menu holds a Viewport.
    /// Each content holder under that Viewport must carry the same name as its tab, because the
    /// holder is found by uiObject.name.
    /// </summary>
    public void SwitchItemTab(GameObject uiObject)
    {
        // first lets cache some data
        Transform gridTabs = uiObject.transform.parent;
        // The tab row's parent is the per-armature menu root, which holds both Item_Tabs and
        // Item_Menu.
        Transform itemMenuParent = gridTabs.parent.Find("Item_Menu");

        Transform contentParent = itemMenuParent.Find("Viewport");

        // First lets go over all the items in the tab and un-enlarge them
        for (int i = 0; i < gridTabs.childCount; i++)
        {
            if (gridTabs.GetChild(i).gameObject == uiObject)
            {
                // The selected tab is widened to 170 while the others stay at 150, so the size
                // change alone shows which tab is active.
                gridTabs.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(170, 50);

                // ignoring the case, we're trying to convert armortype(weapon)tab to its corrisponding tab in the ItemType Enum
                curItemMenuTab = (ItemType)Enum.Parse(typeof(ItemType), gridTabs.GetChild(i).name);
            }
            else
            {
                // Resetting every other tab here makes sure that only one tab stays enlarged after
                // each switch.
                gridTabs.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(150, 50);
            }
        }

        // now lets go over all the item menu tab contents and hide them and reset their scroll positions
        for (int i = 0; i < contentParent.childCount; i++)
        {
            // Every holder is hidden first, including the template Content, which may still exist
            // in the same frame it was destroyed. Only the holder whose name matches the tab is
            // shown again afterwards.
            contentParent.GetChild(i).gameObject.SetActive(false);

            // Setting local y back to 0 scrolls each holder back to its top, so a tab that is
            // opened again starts at the first row.
            Vector3 resetPos = contentParent.GetChild(i).GetComponent<RectTransform>().localPosition;
            resetPos.y = 0;
            contentParent.GetChild(i).GetComponent<RectTransform>().localPosition = resetPos;
        }

        // Now lets show that selected content tab
        contentParent.Find(uiObject.name).gameObject.SetActive(true);

        // and lets assing this scroll rect main content to it
        itemMenuParent.GetComponent<ScrollRect>().content = contentParent.Find(uiObject.name).GetComponent<RectTransform>();

    }

    /// <summary>
    /// Draws a wireframe box around the voxel range from startPos to endPos as 12 thin edge boxes
    /// through Graphics.DrawMesh. DrawMesh renders only for the current frame, so this must be
    /// called every frame while the cursor is visible.
    /// </summary>
    private void drawVoxelCursor(Vector3 startPos, Vector3 endPos)
    {
        float voxelSize = 0.2f;
        float thicknessOffset = voxelSize / 2;

        // The absolute differences make the box size independent of which corner is start and
        // which is end.
        Vector3 boxScale = new Vector3(Mathf.Abs(endPos.x - startPos.x), Mathf.Abs(endPos.y - startPos.y), Mathf.Abs(endPos.z - startPos.z));

        // Adding 0.5 moves each corner from a voxel's integer position to that voxel's centre. The
        // box centre is then the midpoint of the two voxel centres.
        startPos += Vector3.one * 0.5f;
        endPos += Vector3.one * 0.5f;

        Quaternion rotation;
        Vector3 scale;
        Matrix4x4 world;

        Vector3 centerPos = (startPos + endPos) / 2;

        // top
        for (int i = 0; i < 4; i++)
        {
            // Each offset is 0.5 (half a voxel) plus half the extent plus half the edge thickness,
            // so edges sit just outside the voxels. For start (0,0,0) and end (2,0,0), the centre
            // is (1.5,0.5,0.5) and the edges sit at y and z of -0.1 or 1.1. The i<2 and i%2 tests
            // give the four sign pairs (-,-), (-,+), (+,-) and (+,+).
            Vector3 pos = centerPos + (Vector3.up * (0.5f + (voxelSize + boxScale.y) / 2) * (i < 2 ? -1 : 1)) + (Vector3.forward * (0.5f + (voxelSize + boxScale.z) / 2) * (i % 2 == 0 ? -1 : 1));
            rotation = Quaternion.identity;
            // This loop draws the four edges that run along x. Their length is 1 + boxScale.x plus
            // two thicknesses so they close the corners. In the example above that is 3.4,
            // spanning x from -0.2 to 3.2.
            scale = new Vector3(1 + (voxelSize * 2) + boxScale.x, voxelSize, voxelSize);

            world = Matrix4x4.TRS(pos, rotation, scale);
            Graphics.DrawMesh(voxelCursorMesh, world, voxelCursorMat, LayerMask.NameToLayer("WorldUI"));
        }
        // middle
        for (int i = 0; i < 4; i++)
        {
            // This loop places the four edges that run along y at the x/z corners.
            Vector3 pos = centerPos + (Vector3.right * (0.5f + (voxelSize + boxScale.x) / 2) * (i < 2 ? -1 : 1)) + (Vector3.forward * (0.5f + (voxelSize + boxScale.z) / 2) * (i % 2 == 0 ? -1 : 1));
            rotation = Quaternion.identity;
            // The y edges span only 1 + boxScale.y, because the x edges already cover the corner
            // blocks.
            scale = new Vector3(voxelSize, 1 + boxScale.y, voxelSize);
            world = Matrix4x4.TRS(pos, rotation, scale);
            Graphics.DrawMesh(voxelCursorMesh, world, voxelCursorMat, LayerMask.NameToLayer("WorldUI"));
        }

        // bottom
        for (int i = 0; i < 4; i++)
        {
            // This loop places the four edges that run along z at the x/y corners.
            Vector3 pos = centerPos + (Vector3.right * (0.5f + (voxelSize + boxScale.x) / 2) * (i < 2 ? -1 : 1)) + (Vector3.up * (0.5f + (voxelSize + boxScale.y) / 2) * (i % 2 == 0 ? -1 : 1));
            rotation = Quaternion.identity;
            scale = new Vector3(voxelSize, voxelSize, 1 + (boxScale.z));
            world = Matrix4x4.TRS(pos, rotation, scale);
            Graphics.DrawMesh(voxelCursorMesh, world, voxelCursorMat, LayerMask.NameToLayer("WorldUI"));
        }
    }

    /// <summary>
    /// Adds one clickable entry per Armature enum name to the armature list. Each entry's thumbnail
    /// is the image of that armature's "No Armor" armor project. The template entry is destroyed
    /// once all copies are made.
    /// </summary>
    private void generateArmatureMenu()
    {
        Transform itemsList = GameObject.Find("UI/Canvas/Startup/Armature_Menu").transform.Find("Viewport").transform.Find("Content");

        GameObject itemPrefab = itemsList.Find("Item_Template").gameObject;

        var itemNames = Enum.GetNames(typeof(Armature));

        string[] itemNameKeys = new string[itemNames.Length];
        for (int i = 0; i < itemNameKeys.Length; i++)
        {
            itemNameKeys[i] = "<CharacterType_" + itemNames[i] + ">";

            // now lets add its Thumbnail

            string noArmorName = "No Armor";

            // Indexing both dictionaries throws KeyNotFoundException if an armature has no armor
            // entry or no "No Armor" project, so every Armature value needs one.
            ItemProject noArmorProject = ItemDatabase.instance.armorProjectDictionary[itemNames[i]][noArmorName];

            GameObject itemIcon = Instantiate(itemPrefab, itemsList);
            itemIcon.name = itemNames[i];
            itemIcon.transform.Find("Name").GetComponent<UIObjectData>().SetLabelKey(itemNameKeys[i]);

            // LoadImage replaces the 256x256 placeholder size with the decoded image's own
            // dimensions.
            Texture2D texture = new Texture2D(256, 256);
            byte[] data = noArmorProject.thumbnail;
            texture.LoadImage(data);
            itemIcon.transform.Find("Thumbnail").GetComponent<RawImage>().texture = texture;

        }

        Destroy(itemPrefab);
    }

    /// <summary>
    /// Rebuilds the whole item menu for one armature. Any existing menu is destroyed and the
    /// template is cloned. Unlock flags are set on the database projects, and one tab and one
    /// content holder are created per ItemType name. The armor holder (index 0) and the weapon
    /// holder (index 1) are then filled with icons. The new menu stays hidden until SwitchItemMenu
    /// activates it.
    /// </summary>
    private void generateItemMenu(string armatureName)
    {
        Transform itemMenusParent = GameObject.Find("UI/Canvas/Startup/Item_Menus").transform;

        Transform itemMenuParent = itemMenusParent.Find(armatureName);

        if (itemMenuParent != null)
        {
            // The old menu is removed first so a rebuild never leaves two menus with the same
            // armature name under Item_Menus.
            Destroy(itemMenuParent.gameObject);
        }

        GameObject itemMenuTemplate = GameObject.Find("UI/Canvas/Startup/Item_Menu_Parent_Template");

        itemMenuParent = Instantiate(itemMenuTemplate, itemMenusParent).transform;
        itemMenuParent.gameObject.name = armatureName;

        // Both the template and the clone are left inactive. Showing the correct armature menu is
        // left to SwitchItemMenu.
        itemMenuTemplate.SetActive(false);
        itemMenuParent.gameObject.SetActive(false);

        Transform gridContentParent = itemMenuParent.Find("Item_Menu/Viewport").transform;
        GameObject gridContent = gridContentParent.Find("Content").gameObject;

        // Cache our item tab references
        Transform gridTabParent = itemMenuParent.Find("Item_Tabs");
        GameObject gridTabTemplate = gridTabParent.Find("ItemType").gameObject;

        // load up our items and Create a new list of itemNames that contains the keys for LanguageDatabase
        GameObject itemPrefab;
        var itemTypeNames = Enum.GetNames(typeof(ItemType));
        string[] itemTypeNameKeys = new string[itemTypeNames.Length];

        // These lists share their objects with ItemDatabase, so the isUnlocked values set below
        // stay on the database projects. The sorted re-queries further down read those same
        // values.
        List<ArmorProject> armorProjects = ItemDatabase.instance.armorProjectDictionary[armatureName].Values.OrderBy(f => f.itemName).ToList();
        List<WeaponProject> weaponProjects = ItemDatabase.instance.weaponProjectDictionary[armatureName].Values.OrderBy(f => f.itemName).ToList();



        // locking items for human
        foreach (ArmorProject armorProject in armorProjects)
        {
            // For Human only, an official armor piece counts as unlocked when its name appears in
            // all three lists: head, upper body and lower body. Non-Human armatures and custom or
            // workshop items are always unlocked.
            if (armorProject.isOfficialItemProject && armatureName == "Human")
            {
                armorProject.isUnlocked = GameProgressControl.gameProgress.unlockedHeadArmor.Contains(armorProject.itemName) &&
                GameProgressControl.gameProgress.unlockedUpperBodyArmor.Contains(armorProject.itemName) &&
                GameProgressControl.gameProgress.unlockedLowerBodyArmor.Contains(armorProject.itemName);
            }
            else
            {
                armorProject.isUnlocked = true;
            }
        }

        foreach (WeaponProject weaponProject in weaponProjects)
        {
            if (weaponProject.isOfficialItemProject && armatureName == "Human")
            {
                // Official Human weapons are checked against the two-handed list or the one-handed
                // list, depending on isTwoHanded.
                if (weaponProject.isTwoHanded)
                {
                    weaponProject.isUnlocked = GameProgressControl.gameProgress.unlockedWeapons2H.Contains(weaponProject.itemName);
                }
                else
                {
                    weaponProject.isUnlocked = GameProgressControl.gameProgress.unlockedWeapons1H.Contains(weaponProject.itemName);
                }
            }
            else
            {
                weaponProject.isUnlocked = true;
            }
        }

        // generate the item menu itself
        for (int i = 0; i < itemTypeNames.Length; i++)
        {
            // The label key is built from the enum name, for example "<ItemType_Armor>", and is
            // used for both the tab text and its tooltip.
            itemTypeNameKeys[i] = "<ItemType_" + itemTypeNames[i] + ">";

            // load in the item tab
            itemPrefab = Instantiate(gridTabTemplate, gridTabParent);
            // The tab takes the enum name so that SwitchItemTab can parse it back into an
            // ItemType.
            itemPrefab.name = itemTypeNames[i];
            itemPrefab.transform.Find("Text").GetComponent<UIObjectData>().SetLabelKey(itemTypeNameKeys[i]);
            itemPrefab.GetComponent<UIObjectData>().SetTooltipKey(itemTypeNameKeys[i]);


            // Dragon has no weapons so we just dont even load its weapon tab
            if (armatureName == "Dragon" && i == 1)
            {
                // Index 1 is treated as the weapon type throughout this loop, so hiding it for
                // Dragon removes the weapon tab.
                itemPrefab.SetActive(false);
            }

            // load in the item content holder 
            itemPrefab = Instantiate(gridContent, gridContentParent);
            // The holder is given the same name as its tab; SwitchItemTab relies on this to show
            // the matching content.
            itemPrefab.name = itemTypeNames[i];
            if (i > 0)
            {
                itemPrefab.SetActive(false);
            }

            Transform curContentParent = itemPrefab.transform;
            GameObject iconPrefab = curContentParent.Find("Item_Template").gameObject;

            if (i == 0) // if its for armor
            {
                // OrderBy(!isUnlocked) puts unlocked items first because false sorts before true,
                // and ThenBy sorts each group by name. For example, locked "Axe" and unlocked
                // "Sword" come out as Sword, then Axe.
                List<ArmorProject> armorItemProjects = ItemDatabase.instance.armorProjectDictionary[armatureName].Values.OrderBy(f => !f.isUnlocked).ThenBy(f => f.itemName).ToList();

                for (int j = 0; j < armorItemProjects.Count; j++)
                {
                    ArmorProject itemProject = armorItemProjects[j];

                    GameObject itemIcon = Instantiate(iconPrefab, curContentParent);
                    // Locked items hide their real name behind "Locked".
                    itemIcon.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = itemProject.isUnlocked ? itemProject.itemName : "Locked";

                    Texture2D texture = new Texture2D(256, 256);
                    byte[] data = itemProject.thumbnail;
                    texture.LoadImage(data);

                    itemIcon.transform.Find("Thumbnail").GetComponent<RawImage>().texture = texture;
                    // Adds the workshop icon if it came from the workshop
                    itemIcon.transform.Find("WorkshopItem_Icon").gameObject.SetActive(itemProject.workshopID != 0);
                    
                    // Adds the custom icon if its not an official item and not a workshop item
                    itemIcon.transform.Find("CustomItem_Icon").gameObject.SetActive(!itemProject.isOfficialItemProject && itemProject.workshopID == 0);

                    // official items arent in game deletable
                    itemIcon.transform.Find("Delete_Button").gameObject.SetActive(itemProject.workshopID > 0 || !itemProject.isOfficialItemProject);

                    // ItemInfo carries the item's identity on the icon. Click and delete handlers
                    // can then find the project from the icon alone.
                    itemIcon.GetComponent<ItemInfo>().itemName = itemProject.itemName;
                    itemIcon.GetComponent<ItemInfo>().creatorID = itemProject.creatorID;
                    itemIcon.GetComponent<ItemInfo>().uniqueName = itemProject.uniqueName;

                    if (!itemProject.isUnlocked)
                    {
                        // Locked icons are passed false through toggleCanvasGroup and their
                        // thumbnail is tinted black, so only a silhouette shows.
                        toggleCanvasGroup(itemIcon.GetComponent<CanvasGroup>(), false);
                        itemIcon.transform.Find("Thumbnail").GetComponent<RawImage>().color = Color.black;
                    }
                }
            }
            else if (i == 1) // if its for weapons
            {
                // Weapons use the same ordering as armor: unlocked items first, then by name.
                List<WeaponProject> weaponItemProjects = ItemDatabase.instance.weaponProjectDictionary[armatureName].Values.OrderBy(f => !f.isUnlocked).ThenBy(f => f.itemName).ToList();

                for (int j = 0; j < weaponItemProjects.Count; j++)
                {
                    WeaponProject itemProject =  weaponItemProjects[j];

                    GameObject itemIcon = Instantiate(iconPrefab, curContentParent);
                    itemIcon.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = itemProject.isUnlocked ? itemProject.itemName : "Locked";

                    Texture2D texture = new Texture2D(256, 256);
                    byte[] data = itemProject.thumbnail;
                    texture.LoadImage(data);
                    itemIcon.transform.Find("Thumbnail").GetComponent<RawImage>().texture = texture;
                    // Adds the workshop icon if it came from the workshop
                    itemIcon.transform.Find("WorkshopItem_Icon").gameObject.SetActive(itemProject.workshopID != 0);

                    // Adds the custom icon if its not an official item and not a workshop item
                    itemIcon.transform.Find("CustomItem_Icon").gameObject.SetActive(!itemProject.isOfficialItemProject && itemProject.workshopID == 0);

                    // official items arent in game deletable
                    itemIcon.transform.Find("Delete_Button").gameObject.SetActive(itemProject.workshopID > 0 || !itemProject.isOfficialItemProject);

                    itemIcon.GetComponent<ItemInfo>().itemName = itemProject.itemName;
                    itemIcon.GetComponent<ItemInfo>().creatorID = itemProject.creatorID;
                    itemIcon.GetComponent<ItemInfo>().uniqueName = itemProject.uniqueName;

                    if(!itemProject.isUnlocked)
                    {
                        toggleCanvasGroup(itemIcon.GetComponent<CanvasGroup>(), false);
                        itemIcon.transform.Find("Thumbnail").GetComponent<RawImage>().color = Color.black;
                    }
                }
            }

            // Each holder's template icon is removed after its copies are made. Holders for item
            // types other than index 0 and 1 stay empty.
            Destroy(iconPrefab);
        }

        // now set our main item menu scroll content to our default starting tab based on the armature. Ignoring all dragons cause thats weird lets just do default humanoid options : )
        gridContentParent.parent.GetComponent<ScrollRect>().content = gridContentParent.GetChild(1).GetComponent<RectTransform>();

        // curItemMenu is set to the Item_Menu object that owns the ScrollRect.
        curItemMenu = gridContentParent.parent.gameObject;

        Destroy(gridContent);
        Destroy(gridTabTemplate);

        // Reopening curItemMenuTab keeps the tab the user last had, instead of always landing on
        // the first tab.
        SwitchItemTab(gridTabParent.Find(curItemMenuTab.ToString()).gameObject);
    }

    /// <summary>
    /// Rebuilds the trait catalogue for the current item type. The armor or weapon trait dictionary
    /// is chosen by curItemType. There is a single "Traits" tab, and each trait gets a button
    /// showing its localized name and its percentage stat rows.
    /// </summary>
    private void generateItemTraitMenu()
    {
        string itemMenuName = "ItemTraitMenu";

        Transform itemMenusParent = currentStepTransform.Find("Panels/Traits/ItemTrait_Menus");

        // Any previous trait menu is destroyed so that switching item type does not stack two
        // menus.
        Transform itemMenuParent = itemMenusParent.Find(itemMenuName);

        if (itemMenuParent != null)
        {
            Destroy(itemMenuParent.gameObject);
        }

        GameObject itemMenuTemplate = currentStepTransform.Find("Panels/Traits/ItemTrait_Menu_Parent_Template").gameObject;

        itemMenuParent = Instantiate(itemMenuTemplate, itemMenusParent).transform;
        itemMenuParent.gameObject.name = itemMenuName;

        itemMenuTemplate.SetActive(false);
        itemMenuParent.gameObject.SetActive(true);

        Transform gridContentParent = itemMenuParent.Find("ItemTrait_Menu/Viewport").transform;
        GameObject gridContent = gridContentParent.Find("Content").gameObject;

        // Cache our item tab references
        Transform gridTabParent = itemMenuParent.Find("ItemTrait_Tabs");
        // The tab and content names come from itemTypeNames, so the content holder here is named
        // "Traits". generateSelectedItemTraits finds the trait buttons through that exact path.
        GameObject gridTabTemplate = gridTabParent.Find("ItemTraitType").gameObject;

        // load up our different item traits
        GameObject itemPrefab;
        string[] itemTypeNames = new string[1] {"Traits"};

        // The key x.name != "NoTrait" is false only for NoTrait, so NoTrait always sorts first and
        // the other traits follow alphabetically.
        List<ItemTrait> itemTraits = ((curItemType == ItemType.Armor) ? ItemTraitDatabase.instance.armorTraitDictionary : ItemTraitDatabase.instance.weaponTraitDictionary).Values.OrderBy(x => x.name != "NoTrait").ThenBy(x => x.name).ToList();

        // generate the item menu itself
        for (int i = 0; i < itemTypeNames.Length; i++)
        {
            // load in the item tab
            itemPrefab = Instantiate(gridTabTemplate, gridTabParent);
            itemPrefab.name = itemTypeNames[i];
            itemPrefab.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = itemTypeNames[i];

            // load in the item content holder 
            itemPrefab = Instantiate(gridContent, gridContentParent);
            itemPrefab.name = itemTypeNames[i];
            if (i > 0)
            {
                itemPrefab.SetActive(false);
            }

            Transform curContentParent = itemPrefab.transform;
            GameObject traitPrefab = curContentParent.Find("ItemTrait_Template").gameObject;

            // disable all our individual stat lists
            Transform traitStatsParent = traitPrefab.transform.Find("Stats/Stats_List");
            // Stat rows are hidden on the template before cloning. Each trait button then starts
            // with no rows shown, and only its own stats are turned on.
            for (int k = 0; k < traitStatsParent.childCount; k++)
            {
                traitStatsParent.GetChild(k).gameObject.SetActive(false);
            }

            if (i == 0) // if its for the traits tab
            {
                for (int j = 0; j < itemTraits.Count; j++)
                {
                    ItemTrait itemTrait = itemTraits[j];

                    GameObject itemButton = Instantiate(traitPrefab, curContentParent);
                    // The button is named after the trait. SetItemTrait uses that name to look the
                    // trait up in the dictionary again.
                    itemButton.name = itemTrait.name;

                    // The key combines item type and trait name, for example
                    // "<ItemTrait_Armor_NoTrait>", so armor and weapon traits that share a name
                    // can have different text.
                    string key = "<ItemTrait_" + curItemType.ToString() + "_" + itemTrait.name + ">";
                    string itemTraitName = LanguageDatabase.instance.GetStringFromKey(key);
                    itemButton.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = itemTraitName;

                    traitStatsParent = itemButton.transform.Find("Stats/Stats_List");
                    var stats = itemTrait.stats.ToArray();
                    for (int w = 0; w < stats.Length; w++)
                    {
                        // Each stat key must match the name of a row under Stats_List. A key
                        // without a row gives a null here, and the next line then throws.
                        Transform statParent = traitStatsParent.Find(stats[w].Key);

                        statParent.gameObject.SetActive(true);

                        string keyStat = "<ItemStat_" + stats[w].Key + ">";
                        string itemStatName = LanguageDatabase.instance.GetStringFromKey(keyStat);

                        // A plus sign is added only for values above zero. A value of 5 shows
                        // "+5%", -3 shows "-3%", and 0 shows "0%".
                        statParent.Find("Text").GetComponent<TextMeshProUGUI>().text = itemStatName + " " + (stats[w].Value > 0 ? "+" : "") + stats[w].Value + "%";
                    }
                }
            }

            Destroy(traitPrefab);
        }

        // now set our main item trait menu scroll content to our first tab
        gridContentParent.parent.GetComponent<ScrollRect>().content = gridContentParent.GetChild(1).GetComponent<RectTransform>();

        Destroy(gridContent);
        Destroy(gridTabTemplate);
    }

    /// <summary>
    /// Rebuilds the list of the item's chosen trait slots from itemProject.itemTraits and marks the
    /// selected slot. It then enables each catalogue button whose trait is not already used, so a
    /// trait can be picked only once. NoTrait is the exception and can fill any number of slots.
    /// </summary>
    private void generateSelectedItemTraits()
    {
        Transform itemTraitList = currentStepTransform.Find("Panels/Traits/SelectedItemTraits_Menu/ItemTraits_List");
        GameObject itemTraitPrefab = itemTraitList.Find("ItemTrait_Template").gameObject;

        var selectedTraits = new List<ItemTrait>();

        var itemTraitDic = (curItemType == ItemType.Armor) ? ItemTraitDatabase.instance.armorTraitDictionary : ItemTraitDatabase.instance.weaponTraitDictionary;

        for (int i = 0; i < itemProject.itemTraits.Count; i++)
        {
            // Trait names that are no longer in the dictionary are shown as NoTrait. Because of
            // this, the dictionary must contain a "NoTrait" entry.
            if (itemTraitDic.TryGetValue(itemProject.itemTraits[i], out ItemTrait itemTrait))
            {
                selectedTraits.Add(itemTrait);
            }
            else
            {
                selectedTraits.Add(itemTraitDic["NoTrait"]);
            }
        }

        // Template stat rows are cleared first so each clone shows only the rows of its own trait.
        Transform traitStatsParent = itemTraitPrefab.transform.Find("Stats/Stats_List");
        for (int i = 0; i < traitStatsParent.childCount; i++)
        {
            traitStatsParent.GetChild(i).gameObject.SetActive(false);
        }

        // destroy all our current item Traits in our item Trait slot
        // loop backwards!
        for (int i = itemTraitList.childCount - 1; i > 0; i--)
        {
            Destroy(itemTraitList.GetChild(i).gameObject);
        }

        // The template itself stays inactive, and each clone is activated explicitly after it is
        // created.
        itemTraitPrefab.gameObject.SetActive(false);

        // create the item traits based on our selected item traits
        for (int i = 0; i < selectedTraits.Count; i++)
        {
            string itemTraitName = selectedTraits[i].name;
            if (itemTraitName != null)
            {
                GameObject itemButton = Instantiate(itemTraitPrefab, itemTraitList);
                itemButton.SetActive(true);
                // The slot index is stored in the name, for example "ItemTrait2".
                // SwitchItemTraitSlot reads it back from the last character.
                itemButton.name = "ItemTrait" + i;

                string key = "<ItemTrait_" + curItemType.ToString() + "_" + itemTraitName + ">";
                string itemName = LanguageDatabase.instance.GetStringFromKey(key);
                itemButton.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = itemName;

                traitStatsParent = itemButton.transform.Find("Stats/Stats_List");
                var stats = selectedTraits[i].stats.ToArray();
                for (int w = 0; w < stats.Length;w++)
                {
                    Transform statParent = traitStatsParent.Find(stats[w].Key);

                    statParent.gameObject.SetActive(true);

                    string keyStat = "<ItemStat_" + stats[w].Key + ">";
                    string itemStatName = LanguageDatabase.instance.GetStringFromKey(keyStat);

                    // Unlike the catalogue, this list uses >= 0, so a zero value shows "+0%" here.
                    statParent.Find("Text").GetComponent<TextMeshProUGUI>().text = itemStatName + " " + (stats[w].Value >= 0 ? "+" : "") + stats[w].Value + "%";
                }

                // if its the selected element, then make sure it shows the selectionBar
                if (i == curItemTraitIndex)
                {
                    // Only the slot at curItemTraitIndex gets its SelectionBars. SetItemTrait
                    // finds the target slot by looking for those bars.
                    itemButton.transform.Find("SelectionBars").gameObject.SetActive(true);
                }
            }
            else
            {
                Debug.LogError("Item trait name cannot be null!");
                continue;
            }

        }

        Transform itemTraitButtonList = currentStepTransform.Find("Panels/Traits/ItemTrait_Menus/ItemTraitMenu/ItemTrait_Menu/Viewport/Traits");

        for (int i = 0; i < itemTraitButtonList.childCount; i++)
        {
            GameObject itemTraitButton = itemTraitButtonList.GetChild(i).gameObject;

            // A button is passed true when it is NoTrait or when no selected trait shares its
            // name. For example, with slots [Sharp, NoTrait], the Sharp button is passed false
            // while NoTrait and every other trait are passed true.
            toggleCanvasGroup(itemTraitButton.GetComponent<CanvasGroup>(), itemTraitButton.name == "NoTrait" || !selectedTraits.Exists(x => x.name == itemTraitButton.name));
        }
    }

    /// <summary>
    /// Marks the clicked trait slot as selected by showing its SelectionBars and hiding the bars on
    /// every sibling, and records its index in curItemTraitIndex.
    /// </summary>
    public void SwitchItemTraitSlot(GameObject uiObject)
    {
        Transform traitSlots = uiObject.transform.parent;

        for (int i = 0; i < traitSlots.childCount; i++)
        {
            GameObject traitsSlot = traitSlots.GetChild(i).gameObject;

            if (traitsSlot == uiObject)
            {
                traitsSlot.transform.Find("SelectionBars").gameObject.SetActive(true);

                // Subtracting '0' from the last character turns the name suffix written by
                // generateSelectedItemTraits into the slot number, so "ItemTrait3" gives 3. Only
                // one digit is read, which limits the index to 0 through 9.
                curItemTraitIndex = traitsSlot.name[traitsSlot.name.Length-1] - '0';
            }
            else
            {
                traitsSlot.transform.Find("SelectionBars").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Writes the clicked catalogue trait into the slot that currently shows SelectionBars, then
    /// rebuilds the selected list and saves the history state.
    /// </summary>
    public void SetItemTrait(GameObject uiObject)
    {
        // The button name is the trait name given by generateItemTraitMenu. An unknown name throws
        // KeyNotFoundException here.
        ItemTrait itemTrait = ((curItemType == ItemType.Armor) ? ItemTraitDatabase.instance.armorTraitDictionary : ItemTraitDatabase.instance.weaponTraitDictionary)[uiObject.name];
        // Six parents walk up from the button through Traits, Viewport, ItemTrait_Menu,
        // ItemTraitMenu and ItemTrait_Menus to the Traits panel. From there the selected-trait
        // list is found.
        Transform selectedTraitListParent = uiObject.transform.parent.parent.parent.parent.parent.parent.Find("SelectedItemTraits_Menu/ItemTraits_List");

        int selectedTraitIndex = -1;

        for (int i = 0; i < selectedTraitListParent.childCount; i++)
        {
            if (selectedTraitListParent.GetChild(i).Find("SelectionBars").gameObject.activeSelf)
            {
                selectedTraitIndex = i;
                break;
            }
        }
        if (selectedTraitIndex > -1)
        {
            // Child 0 of the list is the template, so a child index is one more than its
            // itemTraits index. For example, the bars on child 2 select itemTraits[1].
            selectedTraitIndex -= 1;
            itemProject.itemTraits[selectedTraitIndex] = itemTrait.name;

            // The list is rebuilt so the new trait's name and stats appear and the catalogue
            // buttons are enabled or disabled again.
            generateSelectedItemTraits();
            saveToHistory();
        }
        else
        {
            Debug.LogError("Currently selected item trait slot not found!");
        }
    }
}
