using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Steamworks;
using UnityEngine;

/// <summary>
/// Builds what the Workshop jobs find beside the menus MenuScene builds: the SteamController and
/// items in the stand-in's local Workshop. Plays the Steam client's part for the overlay callback.
/// </summary>
public static class WorkshopScene
{
    public static SteamController BuildSteamController()
    {
        return new GameObject("SteamController").AddComponent<SteamController>();
    }

    /// <summary>
    /// The Steam client opening or closing its overlay: the callback is queued as the stand-in
    /// queues its own and SteamManager delivers it on the next frame.
    /// </summary>
    public static void Overlay(bool active)
    {
        GameOverlayActivated_t callback = new GameOverlayActivated_t();
        callback.m_bActive = (byte)(active ? 1 : 0);
        typeof(SteamAPI).GetMethod("PostCallback", BindingFlags.NonPublic | BindingFlags.Static)
            .MakeGenericMethod(typeof(GameOverlayActivated_t))
            .Invoke(null, new object[] { new Func<GameOverlayActivated_t>(() => callback) });
        EngineLoop.Frame();
    }

    public static string WorkshopFolder
    {
        get { return Path.Combine(Application.persistentDataPath, "Workshop"); }
    }

    /// <summary>
    /// A subscribed item in the local Workshop; null content leaves it not installed.
    /// </summary>
    public static string Subscribe(ulong id, string fileName, string content, bool needsUpdate = false)
    {
        string folder = Path.Combine(WorkshopFolder, id.ToString());
        Directory.CreateDirectory(folder);
        File.AppendAllText(Path.Combine(WorkshopFolder, "subscriptions.txt"), id + Environment.NewLine);
        if (content != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "content"));
            File.WriteAllText(Path.Combine(folder, "content", fileName), content);
        }
        if (needsUpdate)
        {
            File.WriteAllText(Path.Combine(folder, "needs_update"), "");
        }
        return folder;
    }

    /// <summary>
    /// An exported armour file as the item creator writes it (serialized, then ed).
    /// </summary>
    public static string ArmorFile(string itemName)
    {
        Armor armor = new Armor();
        armor.itemName = itemName;
        armor.armatureName = "Human";
        return ItemCreator.ed(JsonConvert.SerializeObject(armor));
    }
}
