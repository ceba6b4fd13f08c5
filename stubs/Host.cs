// Host hooks, not a library: the part that the loader, the game and its player play around the
// plug-in (register the game's Karve, load the plug-in, raise the prefab event, spawn a boat and
// a player, take the helm, press keys, run frames). Shared by example/ and tests/.
using BepInEx;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// From a clean state: the game registers its Karve (unless told not to), the loader loads the
    /// plug-in on a new object, and the game raises the prefab event. Returns the plug-in's object.
    /// </summary>
    public static GameObject Start<TPlugin>(bool withKarve = true) where TPlugin : BaseUnityPlugin, new()
    {
        PrefabManager.Reset();
        PieceManager.Reset();
        Player.m_localPlayer = null;
        if (withKarve)
        {
            GameObject karve = new GameObject("Karve");
            karve.AddComponent<Ship>();
            karve.AddComponent<ZNetView>();
            karve.AddComponent<Rigidbody>();
            PrefabManager.Instance.AddPrefab(new CustomPrefab(karve, false));
        }

        GameObject loader = new GameObject(typeof(TPlugin).Name);
        loader.AddComponent<TPlugin>();
        RaisePrefabsRegistered();
        return loader;
    }

    public static void RaisePrefabsRegistered() => PrefabManager.RaisePrefabsRegistered();

    public static GameObject Spawn(string prefabName) => Object.Instantiate(PrefabManager.Instance.GetPrefab(prefabName));

    /// <summary>A new local player holding the given stacks.</summary>
    public static Player SpawnPlayer(params ItemDrop.ItemData[] items)
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        player.GetInventory().GetAllItems().AddRange(items);
        Player.m_localPlayer = player;
        return player;
    }

    public static ItemDrop.ItemData Item(string dropPrefabName, int stack)
    {
        return new ItemDrop.ItemData { m_dropPrefab = new GameObject(dropPrefabName), m_stack = stack };
    }

    public static void TakeHelm(GameObject boat, Player player)
    {
        boat.GetComponent<ZNetView>().GetZDO().Set("user", player.GetPlayerID());
    }

    /// <summary>One frame of the given length, with the given keys pressed down in it.</summary>
    public static void Frame(GameObject boat, float deltaTime, params KeyCode[] keys)
    {
        Time.deltaTime = deltaTime;
        Input.s_keysDown.UnionWith(keys);
        boat.SendMessage("Update");
        Input.s_keysDown.Clear();
    }
}
