/*
 * On Start, reads the active campaign from the global data, tests every listed condition against
 * it, and applies each effect with that single result, so the effect's objects end up active only
 * when all conditions hold. TestConditions counts the conditions that pass and compares the count
 * with the array length, so an empty condition array counts as met. DoEffect acts only for
 * SetActive; any other effect kind leaves the objects unchanged.
 */
using System;
using UnityEngine;
[Serializable]
public class HubCondition
{
    public HubConditionType ConditionType;
    public float ConditionValue;
}
[Serializable]
public class HubEffect
{
    public HubConditionEffect Effect;
    public GameObject[] Objects;
}
public class HubConditions : MonoBehaviour
{
    public HubCondition[] conditions;
    public HubEffect[] effects;
    GlobalData globalData;
    void Start()
    {
        // Must be set before TestConditions runs, since every condition case reads the active
        // campaign through it.
        globalData = Manager<GlobalData>.Instance;
        bool doEffect = TestConditions();
        foreach (HubEffect ef in effects)
        {
            DoEffect(ef, doEffect);
        }
    }
    void Update()
    {
    }
    bool TestConditions()
    {
        int met = 0;
        foreach (HubCondition cond in conditions)
        {
            bool conditionMet = false;
            switch (cond.ConditionType)
            {
                case HubConditionType.TierEqualOrGreater:
                    // ConditionValue is truncated to int, so 2.7 requires hub tier 2 or higher.
                    if (globalData.ActiveCampaign.HubTier >= (int)cond.ConditionValue)
                        conditionMet = true;
                    break;
                case HubConditionType.WarscaleBelow:
                    if (globalData.ActiveCampaign.Warscale < cond.ConditionValue)
                        conditionMet = true;
                    break;
                case HubConditionType.WarscaleAbove:
                    if (globalData.ActiveCampaign.Warscale > cond.ConditionValue)
                        conditionMet = true;
                    break;
            }
            if (conditionMet)
                met++;
        }
        // An unhandled condition type never counts as met, so it makes the whole check fail.
        return met == conditions.Length;
    }
    void DoEffect(HubEffect effect, bool doEffect)
    {
        foreach(GameObject gameObject in effect.Objects)
        {
            switch(effect.Effect)
            {
                case HubConditionEffect.SetActive:
                    gameObject.SetActive(doEffect);
                    break;
            }
        }
    }
}
