/*
 * Reads typed values by key and sets defaults from a list of ABTest.
 */
using System.Collections.Generic;

public interface IABTestAdapter
{
    string GetString(string key);
    float GetFloat(string key);
    bool GetBool(string key);
    int GetInt(string key);
    void SetDefaults(List<ABTest> tests);
}
