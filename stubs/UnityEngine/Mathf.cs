// Stand-in for UnityEngine.Mathf: float maths helpers with the engine's conventions.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only these helpers exist here; Unity's Mathf also has others, such as Repeat, PingPong,
    /// Approximately and Exp.
    /// </summary>
    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) { return MathF.Abs(f); }
        public static float Sin(float f) { return MathF.Sin(f); }
        public static float Cos(float f) { return MathF.Cos(f); }
        public static float Tan(float f) { return MathF.Tan(f); }
        public static float Atan(float f) { return MathF.Atan(f); }
        public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
        public static float Sqrt(float f) { return MathF.Sqrt(f); }
        public static float Pow(float f, float p) { return MathF.Pow(f, p); }
        public static float Log(float f) { return MathF.Log(f); }
        public static float Log10(float f) { return MathF.Log10(f); }
        public static float Floor(float f) { return MathF.Floor(f); }
        public static int FloorToInt(float f) { return (int)MathF.Floor(f); }
        public static float Round(float f) { return MathF.Round(f); }
        public static int RoundToInt(float f) { return (int)MathF.Round(f); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }

        public static float Max(params float[] values)
        {
            float m = values.Length > 0 ? values[0] : 0f;
            foreach (float v in values)
            {
                if (v > m)
                {
                    m = v;
                }
            }
            return m;
        }

        public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
        public static int Clamp(int v, int min, int max) { return v < min ? min : (v > max ? max : v); }
        public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }
        public static float InverseLerp(float a, float b, float v) { return a != b ? Clamp01((v - a) / (b - a)) : 0f; }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            return Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
        }

        public static float DeltaAngle(float current, float target)
        {
            float d = target - current;
            d = Clamp(d - Floor(d / 360f) * 360f, 0f, 360f);
            return d > 180f ? d - 360f : d;
        }

        /// <summary>
        /// All six arguments are required here; Unity also has shorter overloads that default
        /// maxSpeed to infinity and deltaTime to Time.deltaTime.
        /// </summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            // Critically damped spring, approximated exponential decay.
            smoothTime = Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float x = omega * deltaTime;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float maxChange = maxSpeed * smoothTime;
            float change = Clamp(current - target, -maxChange, maxChange);
            float goal = target;
            target = current - change;
            float temp = (currentVelocity + omega * change) * deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * exp;
            float output = target + (change + temp) * exp;
            if (goal - current > 0f == output > goal)
            {
                output = goal;
                currentVelocity = 0f;
            }
            return output;
        }
    }
}
