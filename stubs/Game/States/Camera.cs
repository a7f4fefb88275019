// Stand-in of the game's API: camera params (CameraTargetParams, CharacterCameraParams, HG.BlendableTypes).
using System.Collections.Generic;
using HG.BlendableTypes;
using UnityEngine;

namespace HG.BlendableTypes
{
    public struct BlendableFloat { public float value, alpha; }
    public struct BlendableVector3 { public Vector3 value; public float alpha; }
    public struct BlendableBool { public bool value; public float alpha; }
}

namespace RoR2
{
    public struct CharacterCameraParamsData
    {
        public BlendableFloat minPitch, maxPitch, wallCushion, pivotVerticalOffset, fov;
        public BlendableVector3 idealLocalCameraPos;
        public BlendableBool isFirstPerson;

        public static readonly CharacterCameraParamsData basic = new CharacterCameraParamsData
        {
            minPitch = new BlendableFloat { value = -70f, alpha = 1f },
            maxPitch = new BlendableFloat { value = 70f, alpha = 1f },
            wallCushion = new BlendableFloat { value = 0.1f, alpha = 1f },
            pivotVerticalOffset = new BlendableFloat { value = 1.1f, alpha = 1f },
            fov = new BlendableFloat { value = 60f, alpha = 1f },
            idealLocalCameraPos = new BlendableVector3 { value = new Vector3(0f, 0f, -5f), alpha = 1f },
            isFirstPerson = new BlendableBool { value = false, alpha = 1f },
        };
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data = CharacterCameraParamsData.basic;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public class CameraParamsOverride
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority, transitionDuration;
        }

        public struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public struct CameraParamsOverrideHandle
        {
            public CameraParamsOverride target;
            public bool isValid => target != null;
        }

        public CharacterCameraParams cameraParams;
        public List<CameraParamsOverride> overrides = new List<CameraParamsOverride>();
        public List<Vector4> recoils = new List<Vector4>();

        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            var o = new CameraParamsOverride { cameraParamsData = request.cameraParamsData, priority = request.priority, transitionDuration = transitionDuration };
            overrides.Add(o);
            return new CameraParamsOverrideHandle { target = o };
        }

        /// <summary>
        /// The override is removed at once and transitionDuration is ignored, where the game blends
        /// the camera back out over that time.
        /// </summary>
        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            if (handle.target != null) overrides.Remove(handle.target);
            return default;
        }

        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) =>
            recoils.Add(new Vector4(verticalMin, verticalMax, horizontalMin, horizontalMax));
    }
}
