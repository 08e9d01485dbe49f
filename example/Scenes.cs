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

        Place<SyranexLocalisation>("Localisation", ui);
        var setup = Place<SyranexSetupController>("Syranex", ui);
        setup.panelParent = ui;
        Place<SyranexWorkingScreen>("WorkingScreen", ui);
        var audio = Place<SyranexAudioManager>("AudioManager", ui);
        audio.SyranexAudioClip = Template("SyranexAudioClip", prefabs);
        audio.SyranexAudioClip.AddComponent<AudioSource>();
        var firebase = Place<FirebaseAnalytics>("FirebaseAnalytics", ui);
        firebase.firebasePN = Template<FirebasePN>("FirebasePN", prefabs).gameObject;
        var analytics = Place<AnalyticsHandler>("Analytics", ui);
        analytics.analyticsObj = new System.Collections.Generic.List<GameObject> { Place<FBAnalytics>("FBAnalytics", ui).gameObject, firebase.gameObject };
        Place<SyranexDownloadHandler>("DownloadHandler", ui);
        Place<SyranexUI>("SyranexUI", ui);
        Hide(Place<SyranexErrorView>("ErrorView", ui), "Panel");
        Hide(Place<SyranexParentalControl>("ParentalControl", ui), "ParentCheckPanel");
        Hide(Place<SyranexReview>("Review", ui), "ReviewPanel");
        Place<SyranexAppsflyer>("Appsflyer", ui);
        setup.screenHandler = Place<ScreensHandler>("ScreensHandler", ui);
        setup.screenHandler.gameObject.SetActive(false);

        setup.mainMenuPrefab = MainMenu(prefabs);
        setup.registrationPrefab = Template<SyranexRegistration>("RegistrationPanels", prefabs).gameObject;
        setup.registrationPrefab.transform.Find("InitialScreen");
        Hide(setup.registrationPrefab.transform, "_signinScreen/ForgotPasswordPanel");
        setup.mathQuestionsPrefab = MathQuestions(prefabs);
        setup.progQuestionsPrefab = ProgQuestions(prefabs);

        canvas.SetActive(true);
    }

    /// <summary>The main menu prefab: the Mathlab menu with its home screen, the player screens and the parents' panels.</summary>
    static GameObject MainMenu(GameObject prefabs)
    {
        var menu = Template("MainMenuPanels", prefabs).transform;
        var mathlab = Add<GarteRix>(Child(menu, "Mathlab"));
        var home = Add<SyranexHomeGameScreen>(mathlab.gameObject);
        mathlab._homeGamesPanel = home.homeGameScreen;
        Chain(mathlab.transform, "MathPanel/Scroll View/Viewport/Content", "MathPanel/LevelsTop/Progress/Fill");
        Hide(mathlab.transform, "MathPanel");
        mathlab.TopicPrefab = Topic(prefabs, "Topic", "TopicName", "Progress/Fill", "ProgressImage", "ProgressText", "Outline", "LoadImage", "StarBackground", "Star 1", "Star 2", "Star 3");
        mathlab.LevelPrefab = Topic(prefabs, "Level", "TopicName", "TopicImage", "Shadow", "Outline", "OutlineEmpty");
        mathlab.LevelPrefab.AddComponent<ToggleGroup>();
        mathlab.SubtopicPrefab = Topic(prefabs, "Subtopic", "TopicName", "TopicImage", "Toggle");
        mathlab.subsPrefab = Subscription(prefabs);
        home.gameButton = Template("GameButton", prefabs);
        home.gameButton.AddComponent<Button>();

        var creator = Add<SyranexPlayerCreator>(Child(menu, "PlayerCreator")).transform.Find("CreatePlayerScreen/Container");
        creator.Find("Grade/NumberText").GetComponent<TMPro.TextMeshProUGUI>().text = "0";
        creator.Find("Gender/GirlImage").GetComponent<Image>().enabled = false;
        creator.Find("Gender/NoGenderImage").GetComponent<Image>().enabled = false;
        creator.Find("Subject/ProgImage").GetComponent<Image>().enabled = false;
        creator.parent.gameObject.SetActive(false);
        Hide(Add<SyranexPickPlayer>(Child(menu, "PickPlayer")), "PickPlayerPanel");
        var stats = Add<SyranexStatistics>(Child(menu, "Statistics"));
        var classroom = Add<SyranexGoogleClassroom>(stats.gameObject);
        classroom.GoogleClassroomTogglePrefab = Template("ClassroomToggle", prefabs);
        classroom.GoogleClassroomTogglePrefab.AddComponent<Toggle>();
        Child(classroom.GoogleClassroomTogglePrefab.transform, "Label").AddComponent<Text>();
        var display = Add<SyranexStatsDisplayCreator>(Child(stats.transform, "StatsPanel"));
        display._subjectStats = Many<SyranexSubjectStats>(display.transform, "SubjectStats", 2);
        display._subjectDistribution = Many<SyranexSubjectStats>(display.transform, "SubjectDistribution", 2);
        display._weeklyStats = Many<SyranexWeekStatsDisplay>(display.transform, "WeekStats", 4);
        display.gameObject.SetActive(false);

        var shop = Add<SyranexShop>(Child(menu, "Shop"));
        foreach (var size in new[] { "small", "medium", "large" })
        {
            var bar = Add<SyranexProgressBar>(Child(shop.transform, "ShopPanel/ItemPanel/" + size));
            Chain(bar.ProgressBar, "Fill");
        }
        Hide(shop, "ShopPanel");
        Add<SyranexFreeMode>(Child(menu, "FreeMode")).subsGenerated = null;
        Hide(Add<SyranexTerms>(Child(menu, "Terms")), "TermsPanel");
        Hide(Add<SyranexBenefitsSignup>(Child(menu, "BenefitsSignup")), "BenefitsOfSignup");
        Hide(Add<SyranexUpdateUser>(Child(menu, "UpdateUser")), "UpdateUserPanel");
        var crossPromotion = Add<SyranexCrossPromotion>(Child(menu, "CrossPromotion"));
        Chain(crossPromotion.transform, "CrossPromoPanel/Scroll View/Viewport/Content");
        // The game list is filled at the start with the panel shown: its texts are found among the active children.
        crossPromotion.CrossPromotionPrefab = Template<SyranexCrossPromotionElement>("CrossPromotionGame", prefabs).gameObject;
        Child(crossPromotion.CrossPromotionPrefab.transform, "Text").AddComponent<Text>();
        return menu.gameObject;
    }

    /// <summary>A topic, level or subtopic button of the Mathlab menu, with the children the menu fills.</summary>
    static GameObject Topic(GameObject prefabs, string name, params string[] children)
    {
        var topic = Template<SyranexTopic>(name, prefabs).gameObject;
        topic.AddComponent<Button>();
        Chain(topic.transform, children);
        return topic;
    }

    /// <summary>The subscription offer that the free mode opens, with its deals.</summary>
    static GameObject Subscription(GameObject prefabs)
    {
        var offer = Template<SyranexAssetBundle>("SubscribeBundle", prefabs).transform;
        Chain(offer, "VideoBox", "BackButton", "TimeLimit/Text", "TimeLimit/TimeLimitText", "BottomButtons/PrivacyPolicy", "BottomButtons/Terms");
        string[] deals = { "monthly", "annual", "BuyOnlyThisBundle" };
        for (int i = 0; i < deals.Length; i++)
        {
            var deal = Add<SyranexDeal>(Child(offer, "Deals/" + deals[i]));
            deal.gameObject.AddComponent<Button>();
            deal.DealOrder = i;
            deal.ProductIdSmallIOS = deal.ProductIdSmallAndroid = deals[i].ToLowerInvariant();
            Chain(deal.transform, "Price/PriceText", "GameIcon");
        }
        return offer.gameObject;
    }

    /// <summary>The maths question panel with its reward system.</summary>
    static GameObject MathQuestions(GameObject prefabs)
    {
        var panel = Template<SyranexQuestionsMath>("MathQuestionsPanel", prefabs).transform;
        Add<SyranexVisualHintCreator>(panel.gameObject);
        Add<SyranexRewardSystemMath>(Child(panel, "RewardPanel"));
        Add<SyranexQuestionSlider>(Child(panel, "QuestionPanel/Bar/Slider")).gameObject.AddComponent<Slider>();
        for (int i = 0; i <= 10; i++) Chain(panel, "QuestionPanel/Bar/NumbersSmall/" + i + "/Text", "QuestionPanel/Bar/NumbersBig/" + i + "/Text");
        Chain(panel, "QuestionPanel/InfoPanel/ProgressContainer/Progress/Fill", "CancelPanel/AvatarPanel/ProgressContainer/Progress/Fill",
            "RewardPanel/EndPanel/AvatarPanel/ProgressContainer/Progress/Fill");
        Hide(panel, "QuestionPanel", "CancelPanel", "RewardPanel/StartPanel", "RewardPanel/EndPanel");
        return panel.gameObject;
    }

    /// <summary>The programming question panel with its command panel, maze and reward system.</summary>
    static GameObject ProgQuestions(GameObject prefabs)
    {
        var panel = Template<SyranexQuestionsProg>("ProgQuestionsPanel", prefabs).transform;
        var commands = Add<SyranexProgrammingCommandPanel>(panel.gameObject);
        Add<SyranexVisualHintCreator>(panel.gameObject);
        Add<SyranexRewardSystemProg>(Child(panel, "RewardPanel"));
        Chain(panel, "QuestionPanel/LiveHolder/Heart1", "QuestionPanel/LiveHolder/Heart2", "QuestionPanel/LiveHolder/Heart3",
            "QuestionPanel/CommandPanel/ConsoleView/Viewport/Content/Lines", "QuestionPanel/InfoPanel/ProgressContainer/Progress/Fill",
            "CancelPanel/AvatarPanel/ProgressContainer/Progress/Fill", "RewardPanel/ProgEndPanel/AvatarPanel/ProgressContainer/Progress/Fill");
        for (int i = 0; i < 4; i++) Chain(panel, "QuestionPanel/InformationButton/" + i);
        Hide(panel, "QuestionPanel/ErrorPanel", "QuestionPanel/TutorialPanel", "QuestionPanel", "CancelPanel", "RewardPanel/StartPanel", "RewardPanel/ProgEndPanel");
        commands.PictureCom = Command(prefabs, "PictureCom", "Background", "Frame", "Picture");
        commands.HybridCom = Command(prefabs, "HybridCom", "Background", "Frame", "Picture", "Label");
        commands.TextCom = Command(prefabs, "TextCom", "Background", "Frame", "Text");
        commands.IndexCom = Command(prefabs, "IndexCom", "Background", "Frame", "Text", "3", "4", "5", "Count");
        commands.PictureConsoleLine = Command(prefabs, "PictureConsoleLine", "Number", "Line/Picture");
        commands.HybridConsoleLine = Command(prefabs, "HybridConsoleLine", "Number", "Line/Picture", "Line/Label");
        commands.TextConsoleLine = Command(prefabs, "TextConsoleLine", "Number", "Line/Text");
        commands.IndexPanel = Command(prefabs, "IndexPanel", "1/Text", "2/Text", "3/Text", "4/Text", "5/Text", "Delete");
        for (int i = 1; i <= 5; i++) commands.IndexPanel.transform.Find(i + "/Text").gameObject.AddComponent<Text>().text = i.ToString();
        commands.TotuHandPrefab = Template("TutorialHand", prefabs);
        return panel.gameObject;
    }

    /// <summary>A programming command, console line or index template, its children in the order the command panel reads them.</summary>
    static GameObject Command(GameObject prefabs, string name, params string[] children)
    {
        var command = Template(name, prefabs);
        command.AddComponent<Button>();
        Chain(command.transform, children);
        return command;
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
                if (type == typeof(Transform)) continue;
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

    static GameObject Child(Transform parent, string path) => parent.Find(path).gameObject;

    /// <summary>Makes the children on these paths, as a scene holds them where the code reads them by index.</summary>
    static void Chain(Transform root, params string[] paths)
    {
        foreach (var path in paths) root.Find(path);
    }

    /// <summary>Hides the panels on these paths, as the scene keeps them until the code shows them.</summary>
    static void Hide(Component root, params string[] paths)
    {
        foreach (var path in paths) root.transform.Find(path).gameObject.SetActive(false);
    }

    static T[] Many<T>(Transform parent, string name, int count) where T : MonoBehaviour
    {
        var all = new T[count];
        for (int i = 0; i < count; i++) all[i] = Add<T>(Child(parent, name + i));
        return all;
    }
}
