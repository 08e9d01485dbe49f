// The host's part that the unwritten scenes would hold: scene 0 (the splash) and scene 1 (the game's singletons).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;

public static class Scenes
{
    /// <summary>Registers the scene builders with the engine stand-in.</summary>
    public static void Register()
    {
        Engine.RegisterScene(0, Splash);
        Engine.RegisterScene(1, Game);
    }

    static void Splash()
    {
        new GameObject("SplashScreen").AddComponent<SyranexSplashScreen>();
    }

    /// <summary>Scene 1: the alarm-clock game with the learning module's singletons and the prefab templates they load.</summary>
    static void Game()
    {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var canvas = new GameObject("Canvas", typeof(Canvas));
        canvas.SetActive(false);
        var ui = canvas.transform;

        var setup = Place<SyranexSetupController>("SyranexSetup", ui);
        setup.panelParent = ui;
        Place<SyranexLocalisation>("Localisation", ui);
        var audio = Place<SyranexAudioManager>("AudioManager", ui);
        audio.SyranexAudioClip = Template("SyranexAudioClip", prefabs);
        audio.SyranexAudioClip.AddComponent<AudioSource>();
        var analytics = Place<AnalyticsHandler>("Analytics", ui);
        Add<FBAnalytics>(analytics.gameObject);
        Add<FirebaseAnalytics>(analytics.gameObject).firebasePN = Template<FirebasePN>("FirebasePN", prefabs).gameObject;
        Place<SyranexDownloadHandler>("DownloadHandler", ui);
        Place<SyranexErrorView>("ErrorView", ui);
        Place<SyranexParentalControl>("ParentalControl", ui);
        var crossPromotion = Place<SyranexCrossPromotion>("CrossPromotion", ui);
        crossPromotion.transform.Find("CrossPromoPanel/Scroll View/Viewport/Content");
        crossPromotion.CrossPromotionPrefab = Template<SyranexCrossPromotionElement>("CrossPromotionGame", prefabs).gameObject;
        crossPromotion.CrossPromotionPrefab.transform.Find("Text").gameObject.AddComponent<Text>();
        Place<SyranexUI>("SyranexUI", ui);
        Place<SyranexLoadScreen>("LoadScreen", ui);
        Place<SyranexReview>("Review", ui);
        Place<SyranexAppsflyer>("Appsflyer", ui);
        setup.screenHandler = Place<ScreensHandler>("Screens", ui);
        Place<SyranexWorkingScreen>("WorkingScreen", ui);

        setup.mainMenuPrefab = MainMenu(prefabs);
        setup.registrationPrefab = Template<SyranexRegistration>("RegistrationPanels", prefabs).gameObject;
        var math = Template<SyranexQuestionsMath>("MathQuestionsPanel", prefabs).gameObject;
        Add<SyranexRewardSystemMath>(math);
        Add<SyranexVisualHintCreator>(math);
        setup.mathQuestionsPrefab = math;
        var prog = Template<SyranexQuestionsProg>("ProgQuestionsPanel", prefabs).gameObject;
        Add<SyranexProgrammingCommandPanel>(prog);
        Add<SyranexVisualHintCreator>(prog);
        Add<SyranexRewardSystemProg>(prog);
        setup.progQuestionsPrefab = prog;

        canvas.SetActive(true);
    }

    /// <summary>The main menu prefab: the Mathlab menu with its home screen, the player screens and the parents' panels.</summary>
    static GameObject MainMenu(GameObject prefabs)
    {
        var menu = Template("MainMenuPanels", prefabs);
        var mathlab = Place<GarteRix>("Mathlab", menu.transform);
        mathlab.transform.Find("MathPanel/Scroll View/Viewport/Content");
        Add<SyranexHomeGameScreen>(mathlab.gameObject);
        Place<SyranexPlayerCreator>("PlayerCreator", menu.transform);
        Place<SyranexPickPlayer>("PickPlayer", menu.transform);
        var stats = Place<SyranexStatistics>("Statistics", menu.transform);
        Add<SyranexGoogleClassroom>(stats.gameObject);
        Place<SyranexShop>("Shop", menu.transform);
        Place<SyranexFreeMode>("FreeMode", menu.transform);
        Place<SyranexTerms>("Terms", menu.transform);
        Place<SyranexBenefitsSignup>("BenefitsSignup", menu.transform);
        Place<SyranexUpdateUser>("UpdateUser", menu.transform);
        foreach (Transform child in menu.transform) child.gameObject.SetActive(true);
        return menu;
    }

    /// <summary>A prefab template: active itself, asleep under the inactive prefab root until it is instantiated.</summary>
    static GameObject Template(string name, GameObject prefabs)
    {
        var g = new GameObject(name);
        g.transform.SetParent(prefabs.transform, false);
        return g;
    }

    static T Template<T>(string name, GameObject prefabs) where T : MonoBehaviour => Add<T>(Template(name, prefabs));

    static T Add<T>(GameObject g) where T : MonoBehaviour
    {
        var c = g.AddComponent<T>();
        Wire(c);
        return c;
    }

    /// <summary>
    /// Places a script on a new object, with its inspector references filled as a scene would hold them before it wakes;
    /// under an inactive parent it wakes when the parent is activated.
    /// </summary>
    static T Place<T>(string name, Transform parent) where T : MonoBehaviour
    {
        var g = new GameObject(name);
        g.SetActive(false);
        g.transform.SetParent(parent, false);
        var c = Add<T>(g);
        g.SetActive(true);
        return c;
    }

    /// <summary>
    /// Fills the inspector fields that a scene leaves unset: engine components and objects become children named after the
    /// field (objects start hidden, as panels do), and arrays, lists, strings and serializable classes become empty, as
    /// Unity's serialization makes them.
    /// </summary>
    static void Wire(MonoBehaviour c)
    {
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(c) != null && !(f.GetValue(c) is UnityEngine.Object o && !o) || f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                var type = f.FieldType;
                if (type == typeof(GameObject)) { var g = Child(c, f.Name); g.SetActive(false); f.SetValue(c, g); }
                else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Engine).Assembly && !type.IsAbstract)
                    f.SetValue(c, type == typeof(Transform) ? Child(c, f.Name).transform : Child(c, f.Name).AddComponent(type));
                else if (type == typeof(string)) f.SetValue(c, "");
                else if (type.IsArray) f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(type) || type.IsSerializable && !type.IsValueType && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(Engine).Assembly)
                    f.SetValue(c, Activator.CreateInstance(type));
            }
    }

    static GameObject Child(Component c, string name)
    {
        var g = new GameObject(name);
        g.transform.SetParent(c.transform, false);
        return g;
    }
}
