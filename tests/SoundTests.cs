/*
 * Checks the shot sound through the recorded AkSoundEngine calls. With the sound bank loaded, a
 * shot posts one numeric event on the sniper and sets volume parameters both globally and on that
 * playing instance. It then stops the instance between 0.8 and 0.9 seconds. With the bank flagged
 * unloaded, the game's string-named event plays instead. Each test skips past the list lengths it
 * recorded, so only its own shot's calls are examined.
 */
using System.Linq;
using RoR2;
using SniperRevived.Assets;
using StandIn;
using UnityEngine;
using Xunit;

namespace SniperRevived.Tests;

public class SoundTests : GameTest
{
    private const uint ShotEvent = 763788813u;
    private const uint VolumeAll = 1515868461u;
    private const uint VolumeShots = 1697395839u;

    private static void Shoot(CharacterBody sniper)
    {
        AimAt(sniper, new Vector3(0f, 1.4f, 30f));
        Tap(SkillSlot.Primary);
    }

    [Fact]
    public void Shot_WithTheBank_PostsItsEventAtBothVolumes_AndStopsItsTail()
    {
        CharacterBody sniper = Sniper();
        // Binding the same section and key returns the existing entry, so this sets the effects
        // volume to 50; the test sets it back to 80 at the end.
        SniperRevivedPlugin.Instance.Config.Bind("Sounds", "Sound effects volume", 80f, "").Value = 50f;
        int posts = AkSoundEngine.Posts.Count, rtpcs = AkSoundEngine.RTPCs.Count;
        Shoot(sniper);

        var shot = AkSoundEngine.Posts.Skip(posts).Single(p => p.eventIdOrName is uint id && id == ShotEvent);
        Assert.Same(sniper.gameObject, shot.gameObject);
        var set = AkSoundEngine.RTPCs.Skip(rtpcs).ToList();
        Assert.Contains((VolumeAll, 50f, AkSoundEngine.AK_INVALID_PLAYING_ID), set);
        Assert.Contains((VolumeAll, 50f, shot.playingId), set);
        // At volume 50 the test expects 50 on the first parameter, both globally and per instance,
        // and 62 on the second parameter for the instance.
        Assert.Contains((VolumeShots, 62f, shot.playingId), set);

        Host.Step(0.8f);
        Assert.DoesNotContain(AkSoundEngine.Actions, a => a.playingId == shot.playingId);
        Host.Step(0.1f);
        Assert.Contains(AkSoundEngine.Actions, a => a.playingId == shot.playingId && a.action == AkActionOnEventType.AkActionOnEventType_Stop);
        SniperRevivedPlugin.Instance.Config.Bind("Sounds", "Sound effects volume", 80f, "").Value = 80f;
    }

    [Fact]
    public void Shot_WithoutTheBank_PlaysTheGameSound()
    {
        CharacterBody sniper = Sniper();
        int posts = AkSoundEngine.Posts.Count;
        SniperAssets.soundBankLoaded = false;
        try
        {
            Shoot(sniper);
        }
        finally
        {
            // The finally restores the flag even if the shot throws, so later tests see the bank
            // as loaded.
            SniperAssets.soundBankLoaded = true;
        }

        var played = AkSoundEngine.Posts.Skip(posts).ToList();
        Assert.Contains(played, p => "Play_commando_M1".Equals(p.eventIdOrName) && p.gameObject == sniper.gameObject);
        Assert.DoesNotContain(played, p => p.eventIdOrName is uint);
    }
}
