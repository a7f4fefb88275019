/*
 * Overrides SteadyAim's settings: aiming starts after 0.35 seconds, charge building is off, and
 * FlatBoost 0.75 and FlatChargeFraction 0.35 apply instead.
 */
namespace SniperRevived.States
{
    /// <summary>Utility ADS with a shorter start delay and a flat boost instead of building charge.</summary>
    public class QuickScope : SteadyAim
    {
        protected override float StartDelay => 0.35f;
        protected override bool BuildsCharge => false;
        protected override float FlatBoost => 0.75f;
        protected override float FlatChargeFraction => 0.35f;
    }
}
