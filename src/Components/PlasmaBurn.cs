/*
 * Runs plasma damage over time on the server. Apply stores a burn entry on the target's own
 * component and adds one buff stack. FixedUpdate counts each entry down in 0.4 second ticks, deals
 * its damage through Tick, and removes the entry and its buff stack when its ticks run out. The
 * component removes itself once no entries remain, or straight away on any machine that is not the
 * server.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.Components;

// Plasma burn ammo: the damage is applied as individually attributed ticks over
// the duration rather than a lump sum. One component per target holds all of
// its overlapping burns.
public class PlasmaBurn : MonoBehaviour
{
    private const float TickInterval = 0.4f;

    internal static void Apply(CharacterBody target, GameObject attacker, float damage, float proc, bool crit, float duration)
    {
        if (!NetworkServer.active || !target)
        {
            return;
        }

        var burn = target.GetComponent<PlasmaBurn>();
        if (!burn)
        {
            burn = target.gameObject.AddComponent<PlasmaBurn>();
        }

        // Example: duration 10 gives round(10 × 2.5) = 25 ticks, and any duration under 0.2 still
        // gets 1 tick. Each tick deals the full damage value, so the damage passed in is per tick.
        burn.stacks.Add(new Stack
        {
            attacker = attacker,
            damage = damage,
            proc = proc,
            crit = crit,
            ticks = Mathf.Max(1, Mathf.RoundToInt(duration * (1f / TickInterval)))
        });

        // one buff stack per burn, removed when that burn runs out
        target.AddBuff(Content.SniperBuffs.plasmaBurn);
    }

    private void FixedUpdate()
    {
        if (!NetworkServer.active)
        {
            Destroy(this);
            return;
        }

        var delta = Time.fixedDeltaTime;
        var body = GetComponent<CharacterBody>();

        // Iterates backward so that RemoveAt never skips the next entry. The while loop deals
        // several ticks in one step when the timer has built up that far.
        for (var i = stacks.Count - 1; i >= 0; i--)
        {
            var stack = stacks[i];
            stack.timer += delta;
            while (stack.timer >= TickInterval && stack.ticks > 0)
            {
                stack.timer -= TickInterval;
                stack.ticks--;
                Tick(body, stack);
            }

            if (stack.ticks <= 0)
            {
                if (body)
                {
                    body.RemoveBuff(Content.SniperBuffs.plasmaBurn);
                }
                stacks.RemoveAt(i);
            }
        }

        if (stacks.Count == 0)
        {
            Destroy(this);
        }
    }

    private static void Tick(CharacterBody body, Stack stack)
    {
        var health = body ? body.healthComponent : null;
        // Ticks against a dead or missing target are still counted down, just without dealing
        // damage.
        if (!health || !health.alive)
        {
            return;
        }

        var info = new DamageInfo
        {
            attacker = stack.attacker,
            crit = stack.crit,
            damage = stack.damage,
            damageColorIndex = DamageColorIndex.Default,
            damageType = DamageType.DoT,
            force = Vector3.zero,
            position = body.corePosition,
            // proc coefficient 0 keeps the ticks from triggering on-hit effects
            procChainMask = default,
            procCoefficient = 0f,
        };
        health.TakeDamage(info);
    }

    private class Stack
    {
        internal GameObject attacker;
        internal float damage;
        internal float proc;
        internal bool crit;
        internal int ticks;
        internal float timer;
    }

    private readonly List<Stack> stacks = new List<Stack>();
}
