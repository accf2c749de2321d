using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the BattleSetup scene's objects that BattleSetupControl finds (UI, cameras, the control with its
/// thumbnail camera), and official test items put straight into ItemDatabase.
/// </summary>
public static class BattleSetupScene
{
    public static BattleSetupControl Build()
    {
        Rig.Build("Human");
        Rig.Build("Dragon");
        new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 7;
        new GameObject("Stage Camera").AddComponent<Camera>();

        Transform canvas = child(new GameObject("UI").transform, "Canvas");
        Transform setup = child(canvas, "CharacterSetupMenu");
        child(setup, "Mode_Dropdown", typeof(TMP_Dropdown));
        child(setup, "Stage_Dropdown", typeof(TMP_Dropdown));
        child(setup, "Battle_Button", typeof(CanvasGroup));
        child(setup, "Next_Button").gameObject.SetActive(false);
        Transform add = child(child(setup, "Character_Panels"), "AddCharacter_Button");
        panelTemplate(add);
        child(add, "AddCharacter_Button");

        Transform edit = child(canvas, "CharacterEditMenu");
        child(edit, "Armature_Label");
        child(edit, "CharacterEditPos");
        child(edit, "Item_Menus");
        Transform menu = child(edit, "Item_Menu_Parent_Template");
        itemCard(child(child(child(menu, "Item_Menu", typeof(ScrollRect)), "Viewport"), "Content"), "Item_Template", typeof(CanvasGroup), typeof(ItemInfo));
        child(child(menu, "Item_Tabs"), "ItemType", typeof(UIObjectData));
        child(menu.Find("Item_Tabs/ItemType"), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        child(menu, "Loadouts_Button");
        Transform loadoutCard = child(child(child(menu, "Loadout_Menu"), "Viewport"), "Content");
        loadoutCard = child(loadoutCard, "Loadout_Template");
        child(loadoutCard, "Name", typeof(TextMeshProUGUI));
        child(loadoutCard, "ItemList", typeof(TextMeshProUGUI));
        child(loadoutCard, "Thumbnail", typeof(RawImage));
        itemCard(child(child(edit, "EquippedItems_Menu"), "Item_List"), "Item_Template");
        Transform skin = child(edit, "SkinColor_Menu");
        for (int i = 0; i < 3; i++)
        {
            slider(skin, "Slider" + i, 255).gameObject.AddComponent<SliderControl>();
        }
        Transform popup = child(edit, "SaveLoadout_Popup");
        child(popup, "LoadoutName_Input", typeof(TMP_InputField));
        child(popup, "Save_Button", typeof(CanvasGroup));
        popup.gameObject.SetActive(false);
        edit.gameObject.SetActive(false);

        Transform options = child(child(canvas, "MultiplayerOptionsMenu"), "Options");
        slider(options, "TimeLimit_Slider", 10);
        slider(options, "SlowmoMeter_Slider", 10);
        slider(options, "WeaponFreezeMeter_Slider", 10);
        options.parent.gameObject.SetActive(false);

        Transform chestCanvas = child(GameObject.Find("UI").transform, "Canvas_ItemChests");
        Transform chests = child(chestCanvas, "ItemChests");
        foreach (string name in new[] { "Weapons1H", "Weapons2H", "HeadArmor", "UpperBodyArmor", "LowerBodyArmor" })
        {
            Transform chest = child(chests, name);
            child(child(chest, "Title"), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
            child(chest, "Chest");
            itemCard(chest, "Item").gameObject.SetActive(false);
            child(chest, "OpenChestEffect", typeof(ParticleSystem));
        }
        Transform keys = child(chestCanvas, "KeyCount");
        child(keys, "Text", typeof(TextMeshProUGUI));
        child(keys, "Fill");

        GameObject control = new GameObject("BattleSetupControl");
        Camera thumbnail = child(control.transform, "Thumbnail Camera", typeof(Camera)).GetComponent<Camera>();
        thumbnail.targetTexture = new RenderTexture(8, 8, 24);
        thumbnail.gameObject.SetActive(false);
        return control.AddComponent<BattleSetupControl>();
    }

    /// <summary>
    /// The character panel at roster index i (its sibling index), or a named object under its Buttons_Parent.
    /// </summary>
    public static Transform Panel(int i, string path = null)
    {
        Transform panel = GameObject.Find("UI/Canvas/CharacterSetupMenu/Character_Panels").transform.GetChild(i);
        return path == null ? panel : panel.Find("Buttons_Parent/" + path);
    }

    public static GameObject Find(string path)
    {
        return GameObject.Find("UI").transform.Find(path).gameObject;
    }

    public static Armor AddArmor(string name, bool unlocked = true)
    {
        Armor armor = new Armor { itemName = name, uniqueName = name, isOfficialItem = true, armatureName = "Human" };
        armor.meshData = new MeshData[32];
        armor.meshDataArmorWithSkin = new MeshData[32];
        for (int i = 0; i < armor.meshData.Length; i++)
        {
            armor.meshData[i] = new MeshData();
            armor.meshDataArmorWithSkin[i] = new MeshData();
        }
        for (int i = 0; i < 3; i++)
        {
            armor.thumbnails.Add(new byte[1]);
            armor.isUnlocked.Add(unlocked);
        }
        ItemDatabase.instance.armorDictionary["Human"].Add(name, armor);
        return armor;
    }

    public static Weapon AddWeapon(string name, bool twoHanded, bool unlocked = true)
    {
        Weapon weapon = new Weapon { itemName = name, uniqueName = name, isOfficialItem = true, armatureName = "Human", isTwoHanded = twoHanded };
        weapon.stats.itemType = ItemCreator.ItemType.Weapon;
        weapon.stats.isTwoHanded = twoHanded;
        weapon.meshData = new MeshData[] { new MeshData() };
        weapon.thumbnails.Add(new byte[1]);
        weapon.isUnlocked.Add(unlocked);
        ItemDatabase.instance.weaponDictionary["Human"].Add(name, weapon);
        return weapon;
    }

    private static void panelTemplate(Transform parent)
    {
        Transform panel = child(parent, "Character_Panel_Template");
        child(panel, "CharacterPos");
        Transform buttons = child(panel, "Buttons_Parent");
        child(buttons, "RemoveCharacter_Button", typeof(CanvasGroup));
        child(buttons, "Edit_Button");
        foreach (string name in new[] { "Player_Button", "Team_Button", "Size_Button" })
        {
            child(child(buttons, name, typeof(CanvasGroup), typeof(UIObjectData)), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        }
        Transform players = child(buttons, "Player_Panel");
        foreach (string name in Enum.GetNames(typeof(BattleControl.PlayerNames)))
        {
            child(players, name == "Computer" ? "CPU" : name);
        }
        Transform teams = child(buttons, "Team_Panel");
        Color[] colors = { Color.red, Color.blue, Color.green, Color.magenta };
        for (int i = 0; i < colors.Length; i++)
        {
            child(child(teams, ((BattleControl.TeamNames)i).ToString()), "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().color = colors[i];
        }
        Transform sizes = child(buttons, "Size_Panel");
        foreach (string name in new[] { "1", "2", "4" })
        {
            child(sizes, name);
        }
        players.gameObject.SetActive(false);
        teams.gameObject.SetActive(false);
        sizes.gameObject.SetActive(false);
        panel.gameObject.SetActive(false);
    }

    private static Transform itemCard(Transform parent, string name, params Type[] components)
    {
        Transform card = child(parent, name, components);
        child(card, "Name", typeof(TextMeshProUGUI));
        child(card, "Thumbnail", typeof(RawImage));
        child(card, "CustomItem_Icon");
        child(card, "WorkshopItem_Icon");
        Transform stats = child(card, "Stats");
        foreach (string path in new[] { "BaseStats/Health", "BaseStats/Mass", "BaseStats/MeleeDamage", "BaseStats/RangedDamage", "RangedStats/ProjectileSpeed", "RangedStats/ReloadTime" })
        {
            string[] names = path.Split('/');
            Transform group = stats.Find(names[0]) ?? child(stats, names[0]);
            child(child(group, names[1]), "Text", typeof(TextMeshProUGUI));
        }
        return card;
    }

    private static Slider slider(Transform parent, string name, float max)
    {
        Slider slider = child(parent, name, typeof(Slider)).GetComponent<Slider>();
        slider.maxValue = max;
        slider.wholeNumbers = true;
        child(child(child(slider.transform, "Handle Slide Area"), "Handle"), "Text", typeof(TextMeshProUGUI));
        return slider;
    }

    private static Transform child(Transform parent, string name, params Type[] components)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.transform.SetParent(parent, false);
        foreach (Type type in components)
        {
            gameObject.AddComponent(type);
        }
        return gameObject.transform;
    }
}
