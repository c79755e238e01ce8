/*
 * Standard easing curves that map a progress value k, normally from 0 to 1, to an eased value.
 * Each nested family offers In, easing out of the start, Out, easing into the end, and InOut,
 * which plays a compressed In over the first half and a compressed Out over the second; Linear
 * returns k unchanged.
 */
using UnityEngine;

public class Easing
{
    public static float Linear(float k) { return k; }

    public class Quadratic
    {
        public static float In(float k) { return k * k; }
        public static float Out(float k) { return k * (2.0f - k); }
        public static float InOut(float k)
        {
            // k is doubled in place; below 1 the first half is a halved In curve, otherwise the
            // pre-decrement shifts k so the second half is a halved Out curve lifted by 0.5.
            // Example k=0.75: k becomes 1.5, then 0.5, and -0.5*(0.5*-1.5-1) gives 0.875.
            if ((k *= 2) < 1) return 0.5f * k * k;
            return -0.5f * (--k * (k - 2) - 1);
        }
    }

    public class Cubic
    {
        public static float In(float k) { return k * k * k; }
        /// <summary>
        /// (--k) evaluates first, so the whole product uses k-1: k=0 gives 0 and k=1 gives 1.
        /// </summary>
        public static float Out(float k) { return 1 + (--k) * k * k; }
        public static float InOut(float k)
        {
            if ((k *= 2) < 1) return 0.5f * k * k * k;
            return 0.5f * ((k -= 2) * k * k + 2);
        }
    }

    public class Quartic
    {
        public static float In(float k) { return k * k * k * k; }
        public static float Out(float k) { return 1 - (--k) * k * k * k; }
        public static float InOut(float k)
        {
            if ((k *= 2) < 1) return 0.5f * k * k * k * k;
            return -0.5f * ((k -= 2) * k * k * k - 2);
        }
    }

    public class Quintic
    {
        public static float In(float k) { return k * k * k * k * k; }
        public static float Out(float k) { return 1 + (--k) * k * k * k * k; }
        public static float InOut(float k)
        {
            if ((k *= 2) < 1) return 0.5f * k * k * k * k * k;
            return 0.5f * ((k -= 2) * k * k * k * k + 2);
        }
    }

    public class Sinusoidal
    {
        public static float In(float k) { return 1 - Mathf.Cos(k * Mathf.PI / 2); }
        public static float Out(float k) { return Mathf.Sin(k * Mathf.PI / 2); }
        public static float InOut(float k) { return 0.5f * (1 - Mathf.Cos(Mathf.PI * k)); }
    }

    public class Exponential
    {
        public static float In(float k)
        {
            // Pow(1024, k-1) is 2 to the power 10k-10, which is not zero at k=0, hence the special
            // case.
            return k == 0 ? 0 : Mathf.Pow(1024, k - 1);
        }

        public static float Out(float k)
        {
            return k == 1 ? 1 : 1 - Mathf.Pow(2, -10 * k);
        }

        public static float InOut(float k)
        {
            if ((k *= 2) < 1) return 0.5f * Mathf.Pow(1024, k - 1);
            return 0.5f * (-Mathf.Pow(2, -10 * (k - 1)) + 2);
        }
    }

    public class Circular
    {
        public static float In(float k) { return 1 - Mathf.Sqrt(1 - k * k); }
        public static float Out(float k) { return Mathf.Sqrt(1 - (--k) * k); }

        public static float InOut(float k)
        {
            if ((k *= 2) < 1) return -0.5f * (Mathf.Sqrt(1 - k * k) - 1);
            return 0.5f * (Mathf.Sqrt(1 - (k -= 2) * k) + 1);
        }
    }

    public class Elastic
    {
        public static float In(float k)
        {
            // k is first shifted down by 1, so the growing exponential peaks at the end; at k=1
            // the sine term is sin(-π/2)=-1 and the result is exactly 1.
            return -Mathf.Pow(2, 10 * (k -= 1)) * Mathf.Sin((k - 0.1f) * (2 * Mathf.PI) / 0.4f);
        }

        public static float Out(float k)
        {
            return Mathf.Pow(2, -10 * k) *
                Mathf.Sin((k - 0.1f) * (2 * Mathf.PI) / 0.4f) + 1;
        }

        public static float InOut(float k)
        {
            if ((k *= 2) < 1) return -0.5f * Mathf.Pow(2, 10 * (k -= 1)) * Mathf.Sin((k - 0.1f) * (2 * Mathf.PI) / 0.4f);
            return Mathf.Pow(2, -10 * (k -= 1)) * Mathf.Sin((k - 0.1f) * (2 * Mathf.PI) / 0.4f) * 0.5f + 1;
        }
    }

    public class Back
    {
        private static float s = 1.70158f;
        private static float s2 = 2.5949094f;

        /// <summary>
        /// The result dips below zero while k is under s/(s+1), about 0.63, giving the backward
        /// pull; s2 plays the same role in InOut.
        /// </summary>
        public static float In(float k) { return k * k * ((s + 1) * k - s); }
        public static float Out(float k) { return --k * k * ((s + 1) * k + s) + 1; }

        public static float InOut(float k)
        {
            if ((k *= 2) < 1) return 0.5f * (k * k * ((s2 + 1) * k - s2));
            return 0.5f * ((k -= 2) * k * ((s2 + 1) * k + s2) + 2);
        }
    }

    public class Bounce
    {
        public static float In(float k) { return 1 - Out(1 - k); }

        public static float Out(float k)
        {
            // Four parabolas share curvature 7.5625, which is 2.75 squared, and split at 1/2.75,
            // 2/2.75 and 2.5/2.75; each later bounce dips less, to 0.75, 0.9375 and 0.984375, and
            // k=1 lands exactly on 1.
            if (k < (1 / 2.75f))
            {
                return 7.5625f * k * k;
            }
            else if (k < (2 / 2.75f))
            {
                return 7.5625f * (k -= (1.5f / 2.75f)) * k + 0.75f;
            }
            else if (k < (2.5f / 2.75f))
            {
                return 7.5625f * (k -= (2.25f / 2.75f)) * k + 0.9375f;
            }
            else
            {
                return 7.5625f * (k -= (2.625f / 2.75f)) * k + 0.984375f;
            }
        }

        public static float InOut(float k)
        {
            if (k < 0.5f) return In(k * 2) * 0.5f;
            return Out(k * 2 - 1) * 0.5f + 0.5f;
        }
    }
}
