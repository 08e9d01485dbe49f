/*
 * Consent menu that pauses the game until the player accepts. Acceptance is stored in PlayerPrefs
 * so that later Show calls do nothing.
 */
using DG.Tweening;
using UnityEngine;
 
public class GDPRMenu : Menu
{
    public override void Show()
    {
        // GetInt returns 0 for a missing key, so the menu appears until BT_Ok stores 1.
        if (PlayerPrefs.GetInt("edpr") == 0)
        {
            Time.timeScale = 0;
            PlayerPrefs.SetInt("bootup_promo", 0);
            base.Show();
        }
    }
 
    public void a_Hide()
    {
        base.Hide();
    }
 
    public void BT_Terms()
    {
        SoundManager.Click();
        LinksManager.TermsConditions();
    }
 
    public void BT_Privacy()
    {
        SoundManager.Click();
        LinksManager.PrivacyPolicy();
    }
 
    public void BT_Ok()
    {
        Time.timeScale = 1;
        PlayerPrefs.SetInt("edpr", 1);
        ani.SetInteger("state", 1);
        SoundManager.Click();
        SoundManager.PlaySfx("MoveOut", 0.5f, "sound");
    }
}
