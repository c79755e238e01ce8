/*
 * Each entry describes one premium item with its gem cost and reward, and IAPList is an
 * editor-created asset holding an array of them.
 */
using UnityEngine;

[System.Serializable]
public class PremiumProductScriptableObject
{
    public string id;
    public string name;
    public int gemCost;
    public RewardType type;
    public float stat;
    public string bannerText;
}

[CreateAssetMenu(fileName = "IAPList", menuName = "IAPList", order = 1)]
public class IAPList : ScriptableObject
{
    public PremiumProductScriptableObject[] premiumProducts;
}
