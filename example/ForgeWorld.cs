using System.Linq;
using UnityEngine;
using WiresForgeOfPotentialRework;

/// <summary>
/// What the game and the loader hold when the plug-in runs: a sword, iron and an upgrade stone as
/// item prefabs, a recipe that upgrades the sword with both, a forge whose fail effect carries a
/// projectile, and the local player at the forge with the sword and the materials.
/// </summary>
public sealed class ForgeWorld
{
    public readonly ItemDrop Sword = MakePrefab("Sword", "$item_sword");
    public readonly ItemDrop Iron = MakePrefab("Iron", "$item_iron");
    public readonly ItemDrop Stone = MakePrefab("UpgradeStone", "$item_upgradestone");
    public readonly Recipe Recipe;
    public readonly CraftingStation Forge = new GameObject("Forge").AddComponent<CraftingStation>();
    public readonly Player Player = new GameObject("Player").AddComponent<Player>();
    public readonly InventoryGui Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
    public ItemDrop.ItemData Weapon;

    public ForgeWorld(int quality, int maxQuality, int materials)
    {
        Sword.m_itemData.m_shared.m_maxQuality = maxQuality;
        Stone.m_itemData.m_shared.m_upgradeChance = 0.5f;
        Stone.m_itemData.m_shared.m_breakChance = 0.2f;
        Recipe = new Recipe
        {
            m_item = Sword,
            m_resources = new[]
            {
                new Piece.Requirement { m_resItem = Iron },
                new Piece.Requirement { m_resItem = Stone, m_upgraderResource = true }
            }
        };
        GameObject sparks = new GameObject("vfx_upgrade_fail");
        sparks.AddComponent<Projectile>();
        Forge.m_upgrader = true;
        Forge.transform.position = new Vector3(3f, 0f, 0f);
        Forge.m_craftItemDoneFailEffects.m_effectPrefabs = new[] { sparks };
        Player.m_currentStation = Forge;
        Player.m_localPlayer = Player;
        Inventory inventory = Player.GetInventory();
        Weapon = inventory.AddItem("Sword", 1, quality, 0, 0L, "", new Vector2i(0, 0), false, false, false);
        inventory.AddItem("Iron", materials, 1, 0, 0L, "");
        inventory.AddItem("UpgradeStone", materials, 1, 0, 0L, "");
    }

    /// <summary>Starts the plug-in as the loader does.</summary>
    public static Plugin StartPlugin()
    {
        return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>Selects the sword's recipe and returns what the crafting panel shows.</summary>
    public string Panel()
    {
        Gui.SelectRecipe(Recipe, Weapon);
        return Gui.m_itemCraftType.text;
    }

    /// <summary>Selects the recipe and presses craft; Weapon is then the sword, or null once it is gone.</summary>
    public void Craft()
    {
        Panel();
        Gui.OnCraftPressed();
        Weapon = Player.GetInventory().m_inventory.Find(item => item.m_shared == Sword.m_itemData.m_shared);
    }

    public int Count(ItemDrop material)
    {
        return Player.GetInventory().CountItems(material.m_itemData.m_shared.m_name);
    }

    /// <summary>Tells where each spawned effect stands and how many projectile parts are live on it, then clears them away.</summary>
    public string[] ClearSpawnedEffects()
    {
        GameObject[] spawned = Object.FindObjectsOfType<GameObject>().Where(o => o.name.EndsWith("(Clone)")).ToArray();
        string[] lines = spawned.Select(effect => effect.name + " at " +
            (effect.transform.position.Equals(Player.transform.position) ? "the player" : "the forge") +
            ", live projectile parts: " + effect.GetComponentsInChildren<IProjectile>(true).Length).ToArray();
        foreach (GameObject effect in spawned)
        {
            Object.Destroy(effect);
        }
        return lines;
    }

    private static ItemDrop MakePrefab(string prefabName, string name)
    {
        ItemDrop prefab = new GameObject(prefabName).AddComponent<ItemDrop>();
        prefab.m_itemData.m_shared.m_name = name;
        Inventory.m_itemPrefabs[prefabName] = prefab;
        return prefab;
    }
}
