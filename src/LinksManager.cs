using UnityEngine;

/// <summary>
/// The game's legal links, opened from the GDPR menu.
/// </summary>
public static class LinksManager
{
    public static string termsUrl = "http://kidsgames.example/terms/";
    public static string privacyUrl = "http://kidsgames.example/privacy-policy/";

    public static void TermsConditions()
    {
        Application.OpenURL(termsUrl);
    }

    public static void PrivacyPolicy()
    {
        Application.OpenURL(privacyUrl);
    }
}
