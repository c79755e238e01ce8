// Stand-in for EZ Camera Shake's CameraShaker: a component (on the camera) that sums its shakes each frame into its transform.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;

        public Vector3 DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        public Vector3 DefaultRotInfluence = new Vector3(1, 1, 1);
        public Vector3 RestPositionOffset = new Vector3(0, 0, 0);
        public Vector3 RestRotationOffset = new Vector3(0, 0, 0);

        readonly List<CameraShakeInstance> cameraShakeInstances = new List<CameraShakeInstance>();

        void Awake()
        {
            // EZ Camera Shake's Awake also registers the shaker under its GameObject's name for
            // CameraShaker.GetInstance; this stub only sets Instance, so the last shaker to wake
            // is the one kept.
            Instance = this;
        }

        void Update()
        {
            Vector3 posAddShake = Vector3.zero;
            Vector3 rotAddShake = Vector3.zero;

            for (int i = 0; i < cameraShakeInstances.Count; i++)
            {
                CameraShakeInstance c = cameraShakeInstances[i];
                if (!c.IsShaking)
                {
                    if (c.DeleteOnInactive)
                    {
                        cameraShakeInstances.RemoveAt(i);
                        i--;
                    }
                    continue;
                }
                Vector3 shake = c.UpdateShake();
                posAddShake += Vector3.Scale(shake, c.PositionInfluence);
                rotAddShake += Vector3.Scale(shake, c.RotationInfluence);
            }

            transform.localPosition = posAddShake + RestPositionOffset;
            transform.localEulerAngles = rotAddShake + RestRotationOffset;
        }

        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            CameraShakeInstance shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime);
            shake.PositionInfluence = DefaultPosInfluence;
            shake.RotationInfluence = DefaultRotInfluence;
            cameraShakeInstances.Add(shake);
            return shake;
        }

        public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime)
        {
            CameraShakeInstance shake = new CameraShakeInstance(magnitude, roughness);
            shake.PositionInfluence = DefaultPosInfluence;
            shake.RotationInfluence = DefaultRotInfluence;
            shake.StartFadeIn(fadeInTime);
            cameraShakeInstances.Add(shake);
            return shake;
        }
    }
}
