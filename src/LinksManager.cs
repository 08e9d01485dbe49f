using UnityEngine;

/// <summary>
/// The game's legal links, opened from the GDPR menu.
/// </summary>
public static class LinksManager
{
    public static string termsUrl = "https://www.syranex.com/terms";
    public static string privacyUrl = "https://www.syranex.com/privacy";

    public static void TermsConditions()
    {
        Application.OpenURL(termsUrl);
    }

    public static void PrivacyPolicy()
    {
        Application.OpenURL(privacyUrl);
    }
}
