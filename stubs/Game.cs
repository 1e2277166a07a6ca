// Stand-ins for the game's own classes, which cannot be had here: items, the inventory, the player,
// localization and the message HUD, with only the members that the plug-in, the forge and the
// example call.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public Vector2i m_gridPos;

        // Copies of one prefab share its SharedData.
        public ItemData Clone() { return (ItemData)MemberwiseClone(); }

        public class SharedData
        {
            public string m_name;
            public int m_maxQuality = 1;
            public float m_upgradeChance;
            public float m_breakChance;
        }
    }
}

public class Inventory
{
    // The item prefabs by prefab name, from which AddItem makes items.
    public static readonly Dictionary<string, ItemDrop> m_itemPrefabs = new Dictionary<string, ItemDrop>();

    public readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public bool ContainsItem(ItemDrop.ItemData item) { return m_inventory.Contains(item); }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name)
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    public void RemoveItem(ItemDrop.ItemData item) { m_inventory.Remove(item); }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (item.m_shared.m_name == name && amount > 0)
            {
                int taken = Math.Min(amount, item.m_stack);
                item.m_stack -= taken;
                amount -= taken;
                if (item.m_stack == 0)
                {
                    m_inventory.Remove(item);
                }
            }
        }
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID,
        string crafterName)
    {
        // Refunds take no grid slot.
        return Add(name, stack, quality, variant, new Vector2i(-1, -1));
    }

    // The three flags are part of the signature that a patch names; this stand-in does not use them.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID,
        string crafterName, Vector2i position, bool flag1, bool flag2, bool flag3)
    {
        return Add(name, stack, quality, variant, position);
    }

    private ItemDrop.ItemData Add(string name, int stack, int quality, int variant, Vector2i position)
    {
        ItemDrop.ItemData item = m_itemPrefabs[name].m_itemData.Clone();
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_gridPos = position;
        m_inventory.Add(item);
        return item;
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public CraftingStation m_currentStation;
    public long m_playerID;
    private readonly Inventory m_inventory = new Inventory();

    public CraftingStation GetCurrentCraftingStation() { return m_currentStation; }

    public Inventory GetInventory() { return m_inventory; }

    public long GetPlayerID() { return m_playerID; }

    public string GetPlayerName() { return gameObject.name; }

    // Messages go to the console.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Message(MessageHud.MessageType type, string msg) { Console.WriteLine(msg); }
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    // English, for the forge's messages and the example's items.
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>
    {
        { "$msg_upgrader_success", "$1 was upgraded to quality $2." },
        { "$msg_upgrader_failed", "The upgrade failed: $1 fell to quality $2." },
        { "$msg_upgrader_broke", "The upgrade failed: $1 (quality $2) broke." },
        { "$item_sword", "Sword" },
        { "$item_iron", "Iron" },
        { "$item_upgradestone", "Upgrade stone" }
    };

    public string Localize(string text)
    {
        string word;
        return m_words.TryGetValue(text, out word) ? word : text;
    }

    // Fills $1, $2, ... with the localized words.
    public string Localize(string text, params string[] words)
    {
        string result = Localize(text);
        for (int i = 0; i < words.Length; i++)
        {
            result = result.Replace("$" + (i + 1), Localize(words[i]));
        }
        return result;
    }
}
