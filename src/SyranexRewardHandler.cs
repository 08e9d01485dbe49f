/* Custom Script for Giving Rewards. */
using UnityEngine;

public static class SyranexRewardHandler
{
    public delegate void OnRewardAction();
    /// <summary>
    /// Static: subscriptions outlive scenes until each listener unsubscribes.
    /// </summary>
    public static event OnRewardAction onRewardAction;

    /// <summary>
    /// Called on the player's reward click; notifies every subscribed listener, if any.
    /// </summary>
    public static void Clicked()
    {
        onRewardAction?.Invoke();
    }
}
