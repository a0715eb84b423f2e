/*
 * Reworks the Knurl item: its two stat terms in CharacterBody.RecalculateStats are zeroed, and it
 * instead grants bonus armor held on a KnurlArmor component. That component is attached on a
 * body's first inventory change. It refills armorbonus each physics step while the body is out of
 * danger and resets it when the body holds no Knurl. In HealthComponent.TakeDamage, the On hook
 * drains armorbonus before the original runs, and the IL hook inside it adds what remains to the
 * armor read, so each hit meets armor already reduced by that same hit.
 */
using System;
using BepInEx;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;


namespace Knurl
{

    [R2APISubmoduleDependency(nameof(LanguageAPI))]
    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Knurl : BaseUnityPlugin
    {
        private const string PluginGUID = "com.Quavatia.KnurlRework";
        private const string PluginName = "Knurl_Rework";
        private const string PluginVersion = "1.0.0";

        readonly System.Collections.Generic.Dictionary<string, string> DefaultLanguage =  new System.Collections.Generic.Dictionary<string, string>();

        public void Awake()
        {
            On.RoR2.ItemCatalog.DefineItems += (orig) =>
            {
                orig();
                // Runs after the catalog's own definition step has finished.
                ReplaceKnurlText();
            };

            //-------------------Regen-----------------------
            IL.RoR2.CharacterBody.RecalculateStats += (il) =>
            {
                var c = new ILCursor(il);

                // MatchStloc fills this with the local slot holding the Knurl stack count, and
                // later patterns match loads of that slot.
                var localIndKnurlCount = -1;
                c.GotoNext(
                      x => x.MatchLdcI4((int)RoR2.ItemIndex.Knurl),
                      x => x.MatchCallOrCallvirt<RoR2.Inventory>("GetItemCount"),
                      x => x.MatchStloc(out localIndKnurlCount)
                      );
                c.GotoNext(
                     x => x.MatchLdloc(out _),
                     x => x.MatchLdloc(localIndKnurlCount),
                     x => x.MatchConvR4(),
                     x => x.MatchLdcR4(out _),
                     x => x.MatchMul(),
                     x => x.MatchAdd(),
                     x => x.MatchStloc(out _)
                     );
                // Steps past ldloc, ldloc and conv.r4, so the delegate receives the float count
                // and returns 0 in its place; the multiply then gives 0 and the add leaves the
                // first local unchanged.
                c.Index += 3;
                c.EmitDelegate<Func<float, float>>((origValue) =>
                {
                    return 0f;
                });
                c.GotoNext(
                   x => x.MatchLdloc(localIndKnurlCount),
                   x => x.MatchConvR4(),
                   x => x.MatchLdcR4(out _),
                   x => x.MatchMul(),
                   x => x.MatchLdloc(out _),
                   x => x.MatchMul(),
                   x => x.MatchStloc(out _)
                   );
                // Same step for the second term: after ldloc and conv.r4 the count becomes 0, so
                // the product stored is 0.
                c.Index += 2;
                c.EmitDelegate<Func<float, float>>((origValue) =>
                {
                    return 0f;
                });
            };


            
            //------------------Armor------------------------

            IL.RoR2.HealthComponent.TakeDamage += (il) =>
            {
                var c = new ILCursor(il);
                c.GotoNext(
                      x => x.MatchLdarg(0),
                      x => x.MatchLdfld<HealthComponent>("body"),
                      x => x.MatchCallvirt<CharacterBody>("get_armor")
                  );
                // The cursor sits just after the armor getter, so the delegate receives that
                // value, and Ldarg_0 pushes the HealthComponent as its second argument.
                c.Index += 3;
                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate<Func<float, HealthComponent, float>>((origValue, HealthComponentInstance) =>
                {

                    var KnurlComponentDamage = HealthComponentInstance.body.GetComponent<KnurlArmor>();
                    if (!KnurlComponentDamage)
                    {
                        return origValue;
                    }

                    return (origValue + (KnurlComponentDamage.armorbonus));
                });


            };

            On.RoR2.HealthComponent.TakeDamage += (orig, self, DamageInfo) =>
            {
                // The null-conditional chain yields null for a missing body or inventory, which is
                // not equal to true and so skips the drain.
                if (self.body?.inventory?.GetItemCount(RoR2.ItemIndex.Knurl) >= 1 == true)
                {
                    var KnurlComponentHealth = self.body.GetComponent<KnurlArmor>();
                    if (!KnurlComponentHealth)
                    {
                        orig(self, DamageInfo); return;
                    }
                    if (KnurlComponentHealth.armorbonus > 0)
                    {
                        // Loss is damage divided by level times 1.6 times 1.25 per stack; at level
                        // 10 with one Knurl the divisor is 20, so a 40-damage hit removes 2 armor,
                        // and with two stacks the divisor is 25, so it removes 1.6.
                        KnurlComponentHealth.armorbonus -= (DamageInfo.damage / (self.body.level * 1.6f * Mathf.Pow(1.25f, (self.body.inventory.GetItemCount(RoR2.ItemIndex.Knurl)))));
                    }

                    // A large hit can push the bonus below zero, and this clamp keeps the IL hook
                    // from lowering armor.
                    if (KnurlComponentHealth.armorbonus < 0)
                    {
                        KnurlComponentHealth.armorbonus = 0;


                    }

                    UnityEngine.Debug.Log(KnurlComponentHealth.armorbonus);
                }
                orig(self, DamageInfo);
            };



            On.RoR2.CharacterBody.OnInventoryChanged += KnurlComponent;

        }

        //-----------------Armor----------------
        private void KnurlComponent(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
        {
            orig(self);
            var knurlComponent = self.GetComponent<KnurlArmor>();
            if (!knurlComponent)
            {
                
                // This runs once per body, whether or not it holds Knurl, and FixedUpdate relies
                // on body being set here.
                knurlComponent = self.gameObject.AddComponent<KnurlArmor>();
                knurlComponent.body = self;
            }
        }

        private void ReplaceKnurlText()
        {
            ReplaceString("ITEM_KNURL_PICKUP", "Grow a protective layer of soot and rock.");
            ReplaceString("ITEM_KNURL_DESC", "<style=cIsHealing>Biulds up to 100 armor</style> when out of combat. Additional <style=cStack>stacks</style> reduces <style=cIsUtility>armor lost</style> and <style=cIsUtility>full regrowth time</style> by <style=cIsHealing>20%</style> <style=cStack>(+20% per stack)</style>.");
        }

        private void ReplaceString(string token, string newText)
        {
            // The current text is read before LanguageAPI.Add, so DefaultLanguage keeps the text
            // each token had before the override.
            DefaultLanguage[token] = RoR2.Language.GetString(token);
            LanguageAPI.Add(token, newText);
        }

    }
}

namespace Knurl
{
    /// <summary>
    /// Per-body armor store, read by the TakeDamage IL hook and drained by the On hook.
    /// </summary>
    public class KnurlArmor : MonoBehaviour
    { 
        public float armorbonus = 0f;
        internal CharacterBody body;




        public void FixedUpdate()
        {
            if ((body.inventory.GetItemCount(RoR2.ItemIndex.Knurl)) >= 1)
            {
                var isArmorComplete = (armorbonus >= 100f);

                if (body.outOfDanger && !isArmorComplete)
                {
                    // The rate is 8 times 1.25 per stack per second: one Knurl gives 10 per second
                    // and fills 0 to 100 in 10 seconds, and two give 12.5 and fill it in 8.
                    armorbonus += (8 * Mathf.Pow(1.25f, body.inventory.GetItemCount(RoR2.ItemIndex.Knurl)) * Time.fixedDeltaTime);
                }
                if(armorbonus > 100f)
                {
                    armorbonus = 100f;
                }

            }
            else
            {
                // Losing all Knurl stacks drops the stored bonus at once.
                armorbonus = 0f;
            }
        }

    }
}
