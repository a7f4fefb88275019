// Stand-in of the Wwise sound engine: event posting, RTPCs and stop actions, recorded for tests.
using System.Collections.Generic;
using UnityEngine;

public enum AkActionOnEventType { AkActionOnEventType_Stop = 0, AkActionOnEventType_Pause = 1, AkActionOnEventType_Resume = 2 }

public enum AkCurveInterpolation { AkCurveInterpolation_Linear = 4, AkCurveInterpolation_Sine = 1 }

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;
    public static readonly List<(object eventIdOrName, GameObject gameObject, uint playingId)> Posts = new List<(object, GameObject, uint)>();
    public static readonly List<(uint rtpcId, float value, uint playingId)> RTPCs = new List<(uint, float, uint)>();
    public static readonly List<(AkActionOnEventType action, uint playingId, int fadeMs, AkCurveInterpolation curve)> Actions = new List<(AkActionOnEventType, uint, int, AkCurveInterpolation)>();
    internal static bool modBankLoaded;
    static uint lastPlayingId;

    static uint Post(object evt, GameObject obj, bool known)
    {
        uint id = known && obj ? ++lastPlayingId : AK_INVALID_PLAYING_ID;
        Posts.Add((evt, obj, id));
        return id;
    }

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID) => Post(in_eventID, in_gameObjectID, modBankLoaded);
    /// <summary>
    /// Here any non-empty name with a live object gets a new playing ID, even when no loaded bank
    /// defines the event; the Wwise engine returns AK_INVALID_PLAYING_ID in that case.
    /// </summary>
    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID) => Post(in_pszEventName, in_gameObjectID, !string.IsNullOrEmpty(in_pszEventName));
    public static void SetRTPCValue(uint in_rtpcID, float in_value) => RTPCs.Add((in_rtpcID, in_value, AK_INVALID_PLAYING_ID));
    public static void SetRTPCValueByPlayingID(uint in_rtpcID, float in_value, uint in_playingID) => RTPCs.Add((in_rtpcID, in_value, in_playingID));
    public static void ExecuteActionOnPlayingID(AkActionOnEventType in_ActionType, uint in_playingID, int in_uTransitionDuration, AkCurveInterpolation in_eFadeCurve) =>
        Actions.Add((in_ActionType, in_playingID, in_uTransitionDuration, in_eFadeCurve));
}
