/*
 * Checks the Knurl plug-in against the stub game: each test makes a level 10 body with a chosen
 * stack count, runs fixed steps and lands hits, then compares regen, armor bonus, health or item
 * texts with expected values. Awake runs once, in the static constructor, for all tests.
 * GameObject.all keeps every body ever spawned, so each Time.Advance also steps bodies left by
 * earlier tests.
 */
using HarmonyLib;
using Knurl;
using RoR2;
using UnityEngine;

public class KnurlTests
{
    static readonly Knurl.Knurl plugin = new GameObject().AddComponent<Knurl.Knurl>();

    static KnurlTests() => plugin.Awake();

    static HealthComponent Spawn(int? stacks, float seconds)
    {
        var health = new GameObject().AddComponent<HealthComponent>();
        health.body = health.gameObject.AddComponent<CharacterBody>();
        health.body.level = 10f;
        // A null count gives a body with no Inventory at all, which is not the same as one with
        // zero stacks.
        if (stacks != null) health.gameObject.AddComponent<Inventory>().GiveItem(ItemIndex.Knurl, stacks.Value);
        // The out-of-danger stopwatch starts at 5 s, so the body counts as out of danger for these
        // whole seconds.
        Time.Advance(seconds);
        return health;
    }

    static HealthComponent Hit(HealthComponent health, float damage)
    {
        health.TakeDamage(new DamageInfo { damage = damage });
        return health;
    }

    static float Bonus(HealthComponent health) => health.body.GetComponent<KnurlArmor>().armorbonus;

    [Fact]
    public void TextsReplacedOldKept()
    {
        ItemCatalog.DefineItems();
        Assert.Equal("Grow a protective layer of soot and rock.", Language.GetString("ITEM_KNURL_PICKUP"));
        Assert.Equal("Boost regeneration.", Traverse.Create(plugin).Field<Dictionary<string, string>>("DefaultLanguage").Value["ITEM_KNURL_PICKUP"]);
    }

    [Fact]
    public void RegenSameWithKnurl() => Assert.Equal(Spawn(0, 0f).body.regen, Spawn(2, 0f).body.regen);

    [Fact]
    public void OneComponentKept()
    {
        var body = Spawn(1, 0f).body;
        body.inventory.GiveItem(ItemIndex.Knurl);
        Assert.Single(body.gameObject.GetComponents<KnurlArmor>());
    }

    [Fact]
    public void RegrowsByStacksOutOfDangerUpTo100()
    {
        var health = Hit(Spawn(5, 2f), 0f);
        Time.Advance(4f);
        Assert.Equal(48.83f, Bonus(health), 2);
        Time.Advance(9f);
        Assert.Equal(100f, Bonus(health));
    }

    [Fact]
    public void BonusLowersDamageNotStoredArmor()
    {
        var health = Hit(Spawn(2, 8f), 50f);
        // 50 · 100 / (100 + 98) means the damage formula used 98 armor, though body.armor stays 0.
        Assert.Equal(100f - 5000f / 198f, health.health, 3);
        Assert.Equal(0f, health.body.armor);
    }

    [Fact]
    public void WearByLevelAndStacksClampedAt0()
    {
        var health = Hit(Spawn(2, 8f), 50f);
        Assert.Equal(98f, Bonus(health), 3);
        Assert.Equal(0f, Bonus(Hit(health, 5000f)));
    }

    [Fact]
    public void NoKnurlOrNoInventoryHitsInFull()
    {
        var health = Spawn(2, 8f);
        health.body.inventory.GiveItem(ItemIndex.Knurl, -2);
        Time.Advance(1f);
        Assert.Equal(50f, Hit(health, 50f).health);
        Assert.Equal(50f, Hit(Spawn(null, 0f), 50f).health);
    }
}
