using RoR2;
using UnityEngine;

namespace SniperRevived.Components;

// Plays the display enter animation as soon as the object wakes.
public class DisplayAnimationPlayer : MonoBehaviour
{
    private void Awake()
    {
        var animator = GetComponentInChildren<Animator>();
        if (!animator)
        {
            return;
        }

        var layer = animator.GetLayerIndex("Full, Override");
        if (layer < 0)
        {
            animator.Play("DisplayEnter");
        }
        else
        {
            animator.Play("DisplayEnter", layer, 0f);
        }
    }
}
