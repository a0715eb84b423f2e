// The host: loads the plug-in as the loader would and runs one body (see README).
using HarmonyLib;
using Knurl;
using RoR2;
using UnityEngine;

// Awake is called by hand, because the stub AddComponent runs no Awake.
var plugin = new GameObject().AddComponent<Knurl.Knurl>();
plugin.Awake();
ItemCatalog.DefineItems();
// DefaultLanguage, read through Traverse, pairs each token with its earlier text, and Language
// gives the current text.
foreach (var (token, old) in Traverse.Create(plugin).Field<Dictionary<string, string>>("DefaultLanguage").Value)
{
    Console.WriteLine($"{token}: {Language.GetString(token)}\n  was: {old}");
}
var health = new GameObject().AddComponent<HealthComponent>();
var body = health.body = health.gameObject.AddComponent<CharacterBody>();
// args[0] is the stack count, args[1] is the level, and each later argument is the damage of one
// hit.
body.level = float.Parse(args[1]);
body.gameObject.AddComponent<Inventory>().GiveItem(ItemIndex.Knurl, int.Parse(args[0]));
var knurl = body.GetComponent<KnurlArmor>();
Console.WriteLine($"regen: {body.regen}");
for (var second = 1; second <= 9; second++)
{
    // One second is 50 fixed steps of 0.02 s.
    Time.Advance(1f);
    Console.WriteLine($"{second} s: armor bonus {knurl.armorbonus}");
}
foreach (var damage in args.Skip(2))
{
    health.TakeDamage(new DamageInfo { damage = float.Parse(damage) });
    Console.WriteLine($"hit {damage}: health {health.health}, armor bonus {knurl.armorbonus}");
}
