// Stand-ins for the game's crafting classes, which cannot be had here: the crafting panel with its
// forge, recipes, crafting stations, effects and projectiles, with only the members that the
// plug-in, the forge and the example call. The forge rolls as the plug-in's comments expect it to.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Recipe
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources;
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amountPerLevel = 1;
        public bool m_upgraderResource;

        public int GetAmount(int qualityLevel) { return m_amountPerLevel * qualityLevel; }
    }
}

public class CraftingStation : MonoBehaviour
{
    public bool m_upgrader;
    public EffectList m_craftItemDoneFailEffects = new EffectList();
}

public class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];

    // Spawns a copy of each effect prefab at the position; without a scene graph the parent and
    // scale are not used.
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale)
    {
        GameObject[] spawned = new GameObject[m_effectPrefabs.Length];
        for (int i = 0; i < spawned.Length; i++)
        {
            spawned[i] = UnityEngine.Object.Instantiate(m_effectPrefabs[i], basePos, baseRot);
        }
        return spawned;
    }
}

public interface IProjectile
{
}

public class Projectile : MonoBehaviour, IProjectile
{
}

public class InventoryGui : MonoBehaviour
{
    public struct RecipeSelection
    {
        public RecipeSelection(Recipe recipe, ItemDrop.ItemData itemData)
        {
            Recipe = recipe;
            ItemData = itemData;
        }

        public Recipe Recipe { get; }
        public ItemDrop.ItemData ItemData { get; }
    }

    public Text m_itemCraftType = new GameObject("ItemCraftType").AddComponent<Text>();
    private RecipeSelection m_selectedRecipe;
    private Recipe m_craftRecipe;
    private ItemDrop.ItemData m_craftUpgradeItem;

    // A click in the recipe list: selects the recipe and the item it upgrades.
    public void SelectRecipe(Recipe recipe, ItemDrop.ItemData item)
    {
        m_selectedRecipe = new RecipeSelection(recipe, item);
        UpdateRecipe();
    }

    // The craft button: crafts the selected recipe for the local player at once.
    public void OnCraftPressed()
    {
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        DoCrafting(Player.m_localPlayer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipe()
    {
        ItemDrop.ItemData item = m_selectedRecipe.ItemData;
        m_itemCraftType.text = "Upgrade " + Localization.instance.Localize(item.m_shared.m_name) +
            " to quality " + (item.m_quality + 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoCrafting(Player player)
    {
        Inventory inventory = player.GetInventory();
        ItemDrop.ItemData item = m_craftUpgradeItem;
        int quality = item.m_quality;
        foreach (Piece.Requirement req in m_craftRecipe.m_resources)
        {
            if (inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(quality + 1))
            {
                return;
            }
        }

        ItemDrop.ItemData.SharedData chances = null;
        foreach (Piece.Requirement req in m_craftRecipe.m_resources)
        {
            inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(quality + 1));
            if (req.m_upgraderResource)
            {
                chances = req.m_resItem.m_itemData.m_shared;
            }
        }
        inventory.RemoveItem(item);

        CraftingStation station = player.GetCurrentCraftingStation();
        string name = item.m_shared.m_name;
        int newQuality = quality + 1;
        string message = null;
        if (station.m_upgrader && UnityEngine.Random.value >= chances.m_upgradeChance)
        {
            station.m_craftItemDoneFailEffects.Create(station.transform.position, Quaternion.identity, null, 1f);
            if (UnityEngine.Random.value < chances.m_breakChance)
            {
                player.Message(MessageHud.MessageType.Center,
                    Localization.instance.Localize("$msg_upgrader_broke", name, quality.ToString()));
                return;
            }
            newQuality = quality - 1;
            message = "$msg_upgrader_failed";
        }
        else if (station.m_upgrader)
        {
            message = "$msg_upgrader_success";
        }

        inventory.AddItem(m_craftRecipe.m_item.gameObject.name, 1, newQuality, item.m_variant,
            player.GetPlayerID(), player.GetPlayerName(), item.m_gridPos, false, false, false);
        if (message != null)
        {
            player.Message(MessageHud.MessageType.Center,
                Localization.instance.Localize(message, name, newQuality.ToString()));
        }
    }
}
