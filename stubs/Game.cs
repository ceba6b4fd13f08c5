// Stand-in for the game's own types: the boat, the network view with its key-value store, the
// player with an inventory and on-screen messages, items, and the hover and interact interfaces.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Ship : MonoBehaviour
{
    public float m_sailForceFactor = 0.05f;
}

public class Piece : MonoBehaviour
{
}

/// <summary>Gives its object a new ZDO on Awake. This one machine owns all that it spawns.</summary>
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = new ZDO();
    }

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => true;
    public ZDO GetZDO() => m_zdo;
}

/// <summary>The object's synced key-value store.</summary>
public class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public long GetLong(string name, long defaultValue) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue) => Get(name, defaultValue);
    public float GetFloat(string name, float defaultValue) => Get(name, defaultValue);

    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, float value) => m_values[name] = value;
    public void Set(string name, long value) => m_values[name] = value;

    private T Get<T>(string name, T defaultValue)
    {
        return m_values.TryGetValue(name, out object value) && value is T typed ? typed : defaultValue;
    }
}

public class Humanoid : MonoBehaviour
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    private static long s_lastPlayerID;

    private readonly long m_playerID = ++s_lastPlayerID;
    private readonly Inventory m_inventory = new Inventory();

    /// <summary>The last text shown to the player.</summary>
    public string m_lastMessage;

    public long GetPlayerID() => m_playerID;
    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg)
    {
        m_lastMessage = msg;
        Console.WriteLine("[" + type + " message] " + msg);
    }
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_items;

    /// <summary>Lowers the stack, and drops the item when none is left.</summary>
    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_items.Remove(item);
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack;
    }

    public class SharedData
    {
        public string m_name;
    }
}

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}
