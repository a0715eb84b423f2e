// Stand-in for the game: the item, texts, body and damage the plug-in meets.
using UnityEngine;

namespace RoR2;

public enum ItemIndex
{
    Knurl
}

public static class Language
{
    internal static readonly Dictionary<string, string> strings = new();

    public static string GetString(string token) => strings.GetValueOrDefault(token, token);
}

public static class ItemCatalog
{
    public static void DefineItems()
    {
        Language.strings["ITEM_KNURL_PICKUP"] = "Boost regeneration.";
        Language.strings["ITEM_KNURL_DESC"] = "Boost regeneration, more per level.";
    }
}

public class Inventory : MonoBehaviour
{
    readonly Dictionary<ItemIndex, int> items = new();

    public int GetItemCount(ItemIndex itemIndex) => items.GetValueOrDefault(itemIndex);

    public void GiveItem(ItemIndex itemIndex, int count = 1)
    {
        items[itemIndex] = GetItemCount(itemIndex) + count;
        GetComponent<CharacterBody>()?.OnInventoryChanged();
    }
}

public class CharacterBody : MonoBehaviour
{
    public float level = 1f;
    internal float outOfDangerStopwatch = 5f;

    public Inventory inventory => GetComponent<Inventory>();
    public float armor { get; set; }
    public float regen { get; private set; }
    public bool outOfDanger => outOfDangerStopwatch >= 5f;

    public void FixedUpdate() => outOfDangerStopwatch += Time.fixedDeltaTime;

    public void OnInventoryChanged() => RecalculateStats();

    public void RecalculateStats()
    {
        int knurlCount = inventory.GetItemCount(ItemIndex.Knurl);
        float levelScale = 1f + 0.2f * (level - 1f);
        float flatRegen = levelScale + knurlCount * 1.6f;
        float scaledKnurlRegen = knurlCount * 1.6f * levelScale;
        regen = flatRegen + scaledKnurlRegen;
    }
}

public class DamageInfo
{
    public float damage;
}

public class HealthComponent : MonoBehaviour
{
    public CharacterBody body;
    public float health = 100f;

    public void TakeDamage(DamageInfo damageInfo)
    {
        // Only armor scales damage here; the game's TakeDamage also goes through shield, barrier
        // and many other effects.
        health = Math.Max(0f, health - damageInfo.damage * 100f / (100f + body.armor));
        body.outOfDangerStopwatch = 0f;
    }
}
