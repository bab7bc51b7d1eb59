/*
 * Extends CheatManager with two section-name string constants and nothing else.
 */
using UnityEngine;


public class CheatManagerMobs : CheatManager
{
    public const string PromptToRateSection = "PromptToRate";
    public const string BackButtonSection = "BackButton";
}
