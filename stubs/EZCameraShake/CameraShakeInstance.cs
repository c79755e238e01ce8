// Stand-in for EZ Camera Shake's CameraShakeInstance: one shake with fade in/out, computed from noise over game time.
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShakeInstance
    {
        public float Magnitude;
        public float Roughness;
        public Vector3 PositionInfluence;
        public Vector3 RotationInfluence;
        public bool DeleteOnInactive = true;

        float fadeOutDuration, fadeInDuration;
        bool sustain;
        float currentFadeTime;
        float tick;

        public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            Magnitude = magnitude;
            fadeOutDuration = fadeOutTime;
            fadeInDuration = fadeInTime;
            Roughness = roughness;
            if (fadeInTime > 0)
            {
                sustain = true;
                currentFadeTime = 0;
            }
            else
            {
                sustain = false;
                currentFadeTime = 1;
            }
            tick = Random.Range(-100, 100);
        }

        public CameraShakeInstance(float magnitude, float roughness)
        {
            Magnitude = magnitude;
            Roughness = roughness;
            sustain = true;
            tick = Random.Range(-100, 100);
        }

        internal bool IsShaking
        {
            get { return currentFadeTime > 0 || sustain; }
        }

        internal Vector3 UpdateShake()
        {
            // The offsets come from this stub's hashed value noise rather than from
            // Mathf.PerlinNoise, which EZ Camera Shake uses, so a given tick gives a different
            // shake than the library would.
            var amt = new Vector3(Noise(tick, 0) - 0.5f, Noise(0, tick) - 0.5f, Noise(tick, tick) - 0.5f);

            if (fadeInDuration > 0 && sustain)
            {
                if (currentFadeTime < 1) currentFadeTime += Time.deltaTime / fadeInDuration;
                else if (fadeOutDuration > 0) sustain = false;
            }
            if (!sustain) currentFadeTime -= Time.deltaTime / fadeOutDuration;
            if (currentFadeTime < 0) currentFadeTime = 0;

            tick += Time.deltaTime * Roughness * (sustain ? 1 : currentFadeTime);
            // EZ Camera Shake also scales the tick speed and the amplitude by its ScaleRoughness
            // and ScaleMagnitude modifiers; this stub has neither, so only Roughness, Magnitude
            // and the fade apply.
            return amt * Magnitude * currentFadeTime;
        }

        public void StartFadeOut(float fadeOutTime)
        {
            if (fadeOutTime == 0) currentFadeTime = 0;
            fadeOutDuration = fadeOutTime;
            fadeInDuration = 0;
            sustain = false;
        }

        internal void StartFadeIn(float fadeInTime)
        {
            if (fadeInTime == 0) currentFadeTime = 1;
            fadeInDuration = fadeInTime;
            fadeOutDuration = 0;
            sustain = true;
        }

        // Smooth value noise in [0,1] (stands for Mathf.PerlinNoise, which only the shake uses).
        static float Noise(float x, float y)
        {
            int xi = Mathf.FloorToInt(x), yi = Mathf.FloorToInt(y);
            float xf = x - xi, yf = y - yi;
            float u = xf * xf * (3 - 2 * xf), v = yf * yf * (3 - 2 * yf);
            float a = Hash(xi, yi), b = Hash(xi + 1, yi), c = Hash(xi, yi + 1), d = Hash(xi + 1, yi + 1);
            return Mathf.Lerp(Mathf.Lerp(a, b, u), Mathf.Lerp(c, d, u), v);
        }

        static float Hash(int x, int y)
        {
            unchecked
            {
                int h = x * 374761393 + y * 668265263;
                h = (h ^ (h >> 13)) * 1274126177;
                return ((h ^ (h >> 16)) & 0xFFFF) / 65535f;
            }
        }
    }
}
