/*
 * Turns an attack on one hex of a world into a BattleResult. The public Battle returns a success
 * worth BASE_CP_GAIN, with hexGain set, whenever the hex exists, and null otherwise. SuccessChance
 * returns 1 for every input.
 */
using System;
using UnityEngine;

public class BattleResult
{
    public int x;
    public int y;

    public bool successful;

    public bool hexGain;
    public int CPGain;
}

public static class RunLogic
{
    const float BASE_SUCCESS_CHANCE = 0.75f;
    const int BASE_CP_GAIN = 1;

    public static float SuccessChanceWithoutSpeed(HexModel hex)
    {
        // Evaluates SuccessChance with a fixed average speed of 5.
        return SuccessChance(hex, 5);
    }

    public static float SuccessChance(HexModel hex, float averageSpeed)
    {
        return 1;
    }

    public static BattleResult Battle(int runSeed, WorldModel world, int x, int y, float averageSpeed)
    {
        HexModel hex = world.GetHex(x, y);

        if (hex != null)
        {
            return new BattleResult
            {
                x = x,
                y = y,
                successful = true,
                CPGain = BASE_CP_GAIN,

                hexGain = true
            };
        }
        else
        {
            return null;
        }
    }

    static BattleResult Battle(int runSeed, HexModel hex, float averageSpeed)
    {
        // Seeding Unity's shared generator with runSeed + hex.key makes the roll repeat for the
        // same run and hex; it also resets that global state for every other caller.
        UnityEngine.Random.InitState(runSeed + hex.key);

        bool successful = SuccessChance(hex, averageSpeed) > UnityEngine.Random.Range(0f, 1f);
        if (!successful)
        {
            return new BattleResult
            {
                x = hex.x,
                y = hex.y,
                successful = false,
            };
        }

        return new BattleResult
        {
            x = hex.x,
            y = hex.y,
            successful = true,
            CPGain = BASE_CP_GAIN,
        };
    }
}
