/*
 * Defines the reload outcome tiers and the bar tuning for the two primaries, which differ only in
 * attackSpeedCap. Advance moves the bar by time scaled by attack speed and wraps it, GetTier reads
 * which window the bar sits in, and GetMultiplier turns that tier into a damage multiplier.
 */
using UnityEngine;

namespace SniperRevived.Components;

public enum ReloadTier { Bad, Good, Perfect }

// Timing of the active reload bar. The windows are fractions of the base
// duration; each tier has its own damage multiplier.
internal sealed class ReloadParams
{
    internal static readonly ReloadParams Snipe = new ReloadParams
    {
        baseDuration = 1.5f,
        perfectStart = 0.25f,
        perfectEnd = 0.4f,
        goodStart = 0.4f,
        goodEnd = 0.6f,
        badMult = 1f,
        goodMult = 1.2f,
        perfectMult = 1.5f,
        reloadDelay = 0.4f,
        reloadEndDelay = 0.05f,
        attackSpeedSmoothTime = 2f,
        attackSpeedCap = 1.25f,
    };

    internal static readonly ReloadParams Mag = new ReloadParams
    {
        baseDuration = 1.5f,
        perfectStart = 0.25f,
        perfectEnd = 0.4f,
        goodStart = 0.4f,
        goodEnd = 0.6f,
        badMult = 1f,
        goodMult = 1.2f,
        perfectMult = 1.5f,
        reloadDelay = 0.4f,
        reloadEndDelay = 0.05f,
        attackSpeedSmoothTime = 2f,
        attackSpeedCap = 1.5f,
    };

    internal float baseDuration;
    internal float perfectStart, perfectEnd, goodStart, goodEnd;
    internal float badMult, goodMult, perfectMult;
    internal float reloadDelay, reloadEndDelay;
    internal float attackSpeedSmoothTime;
    internal float attackSpeedCap;

    // diminishing returns above 1, approaching 1 + attackSpeedCap
    internal float AdjustAttackSpeed(float attackSpeed)
    {
        // At or below 1, attack speed passes through unchanged. Above 1, the curve starts from 1
        // with no jump. Example with cap 1.25 and attack speed 2: 1 + 1.25 × (1 − 1.25 / 2.25) ≈
        // 1.556.
        if (attackSpeed <= 1f)
        {
            return attackSpeed;
        }
        return 1f + attackSpeedCap * (1f - attackSpeedCap / (attackSpeed + (attackSpeedCap - 1f)));
    }

    internal float Advance(float deltaTime, float attackSpeed, float barTime)
    {
        // The bar loops. For example, 1.4 + 0.2 at speed 1 gives 1.6 % 1.5 = 0.1.
        return (barTime + deltaTime * AdjustAttackSpeed(attackSpeed)) % baseDuration;
    }

    internal ReloadTier GetTier(float barTime)
    {
        var f = barTime / baseDuration;
        // Perfect is tested first, so the shared 0.4 boundary counts as Perfect. With baseDuration
        // 1.5, barTime 0.6 is Perfect, 0.75 is Good and 1.0 is Bad.
        if (f >= perfectStart && f <= perfectEnd)
        {
            return ReloadTier.Perfect;
        }
        if (f >= goodStart && f <= goodEnd)
        {
            return ReloadTier.Good;
        }
        return ReloadTier.Bad;
    }

    // Adjusted seconds until the good window starts; zero once past the start
    // of the perfect window.
    internal float GetFlatDelay(float barTime, float attackSpeed)
    {
        var f = barTime / baseDuration;
        if (f >= perfectStart)
        {
            return 0f;
        }
        // Example: barTime 0.15 at speed 1 gives (0.4 − 0.1) × 1.5 = 0.45 seconds.
        return (goodStart - f) * baseDuration / AdjustAttackSpeed(attackSpeed);
    }

    internal float GetMultiplier(ReloadTier tier)
    {
        switch (tier)
        {
            case ReloadTier.Perfect:
                return perfectMult;
            case ReloadTier.Good:
                return goodMult;
            default:
                return badMult;
        }
    }
}
