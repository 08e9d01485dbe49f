// The host's part that the unwritten scenes would hold: scene 0 (the splash) and scene 1 (the game's singletons).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;

/// <summary>
/// Builds each scene's objects in code, in the order a scene file would give them. Scripts get
/// their fields filled by Wire before they first wake. Objects that must not wake yet sit under an
/// inactive parent or start inactive. Most child objects are made by looking up their paths with
/// Transform.Find, which here makes the missing children; Program's maze drawing avoids it for that
/// reason.
/// </summary>
public static class Scenes
{
    /// <summary>Registers the scene builders with the engine stand-in.</summary>
    public static void Register()
    {
        // Scene numbers are what Engine.LoadScene takes: 0 gives the splash, 1 the game.
        Engine.RegisterScene(0, Splash);
        Engine.RegisterScene(1, Game);
    }

    static void Splash()
    {
        // The splash script is added directly rather than through Add, so Wire fills none of its
        // fields.
        new GameObject("SplashScreen").AddComponent<SyranexSplashScreen>();
    }

    /// <summary>Scene 1: the alarm-clock game with the learning module's singletons and the prefab templates they load.</summary>
    static void Game()
    {
        // Templates placed under this inactive root never wake, even though each template is
        // active itself.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var canvas = new GameObject("Canvas", typeof(Canvas));
        // The canvas stays inactive until every singleton, prefab and label is set, so all the
        // scripts under it wake together.
        canvas.SetActive(false);
        var ui = canvas.transform;

        // Every Place under the inactive canvas only marks its object active; none of these
        // scripts wakes before the canvas is switched on.
        Place<SyranexLocalisation>("Localisation", ui);
        var setup = Place<SyranexSetupController>("Syranex", ui);
        // Panels that the setup controller creates go under the canvas.
        setup.panelParent = ui;
        Place<SyranexWorkingScreen>("WorkingScreen", ui);
        var audio = Place<SyranexAudioManager>("AudioManager", ui);
        // The clip template lives under Prefabs, so its AudioSource stays asleep until it is
        // instantiated.
        audio.SyranexAudioClip = Template("SyranexAudioClip", prefabs);
        audio.SyranexAudioClip.AddComponent<AudioSource>();
        // Each effect name must already be a child of the manager holding an AudioSource; a
        // missing one makes GetComponent return null and the assignment throw. Clips load from
        // Resources under Syranex/Sounds/.
        foreach (var effect in new[] { "ButtonClick", "AnswerRight", "AnswerWrong", "Subquestion", "CoinCollect", "HighscoreWin", "CommandClick", "Matrix", "HittingWall", "LoosingLife",
            "RefreshButton", "DeleteButton", "TutorialButton", "PlayButton", "CompleteRevive", "CompleteShop", "CompleteUnlock", "GeneralError", "InputKeyboard", "InputMoveBar" })
            audio.transform.Find(effect).GetComponent<AudioSource>().clip = Resources.Load<AudioClip>("Syranex/Sounds/" + effect);
        // This object is active and has no parent, so the manager wakes inside AddComponent;
        // startMusic is set after its Awake but before its Start.
        new GameObject("SoundManager").AddComponent<SoundManager>().startMusic = Resources.Load<AudioClip>("Sounds/music");
        var firebase = Place<FirebaseAnalytics>("FirebaseAnalytics", ui);
        // The push template sits under Prefabs and is handed over as a GameObject.
        firebase.firebasePN = Template<FirebasePN>("FirebasePN", prefabs).gameObject;
        var analytics = Place<AnalyticsHandler>("Analytics", ui);
        // The handler gets both analytics objects, Facebook first and then Firebase.
        analytics.analyticsObj = new System.Collections.Generic.List<GameObject> { Place<FBAnalytics>("FBAnalytics", ui).gameObject, firebase.gameObject };
        Place<SyranexDownloadHandler>("DownloadHandler", ui);
        Place<SyranexUI>("SyranexUI", ui);
        // Hide looks up the named child under each script's object and switches it off, so these
        // panels stay closed until their scripts open them.
        Hide(Place<SyranexErrorView>("ErrorView", ui), "Panel");
        Hide(Place<SyranexParentalControl>("ParentalControl", ui), "ParentCheckPanel");
        Hide(Place<SyranexReview>("Review", ui), "ReviewPanel");
        Place<SyranexAppsflyer>("Appsflyer", ui);
        setup.screenHandler = Place<ScreensHandler>("ScreensHandler", ui);
        // Switched off while the canvas is still inactive, so the screens handler does not wake
        // when the canvas is activated.
        setup.screenHandler.gameObject.SetActive(false);

        // The setup controller only holds these prefab roots; all of them stay under the inactive
        // Prefabs object.
        setup.mainMenuPrefab = MainMenu(prefabs);
        setup.registrationPrefab = Template<SyranexRegistration>("RegistrationPanels", prefabs).gameObject;
        setup.registrationPrefab.transform.Find("InitialScreen");
        // The fields' error marks start off until a check marks them.
        foreach (var field in new[] { "_signinScreen/EmailField", "_signinScreen/PasswordField", "_signinScreen/ForgotPasswordPanel/ForgottenPasswordField",
            "_createAccountScreen/EmailField", "_createAccountScreen/PasswordField", "_createAccountScreen/TermsToggle" })
            setup.registrationPrefab.transform.Find(field + "/ErrorImage").GetComponent<Image>().enabled = false;
        // The reset-password panel starts closed inside the sign-in screen.
        Hide(setup.registrationPrefab.transform, "_signinScreen/ForgotPasswordPanel");
        // Beside each password field, the eye that shows or masks it (its "On" image lit while shown); the fields start masked.
        foreach (var screen in new[] { "_signinScreen", "_createAccountScreen" })
        {
            // Both screens get the same handling; only the path prefix differs.
            var field = setup.registrationPrefab.transform.Find(screen + "/PasswordField").GetComponent<InputField>();
            field.contentType = InputField.ContentType.Password;
            var eye = setup.registrationPrefab.transform.Find(screen + "/ShowPasswordButton");
            // Both eyes call the same ShowPassword handler, each passing its own screen's field.
            Engine.Wire(eye.gameObject.AddComponent<Button>().onClick, setup.registrationPrefab.GetComponent<SyranexRegistration>(), "ShowPassword", argument: field);
            eye.Find("On").GetComponent<Image>().enabled = false; // "Off" is lit, as a blank image is
        }
        // The question panels must be built before Labels runs, because Labels reaches into them
        // through the Prefabs root.
        setup.mathQuestionsPrefab = MathQuestions(prefabs);
        setup.progQuestionsPrefab = ProgQuestions(prefabs);
        setup.crossPromotionPrefab = Template("CrossPromotionAdvert", prefabs);
        // Labels runs last among the builders because its paths cross the registration and
        // main-menu prefabs, the ParentalControl panel on the canvas and the question and offer
        // templates.
        Labels(setup.registrationPrefab.transform, setup.mainMenuPrefab.transform, ui, prefabs.transform);

        // Made before the canvas wakes, so EventSystem.current is set when Program.Click builds
        // its pointer data.
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        canvas.SetActive(true);
        // The level is built after the canvas is active, so its objects wake with the menus
        // already awake.
        AlarmClockGame();
    }

    /// <summary>The alarm-clock level (camera, clock, monster and the surfaces it meets) and the game's menus.</summary>
    static void AlarmClockGame()
    {
        // Make creates each object with its engine parts, fills its script, then activates it.
        var universe = Make<Universe>("Main Camera", typeof(Camera));
        var alarmy = Make<Alarmy>("Alarmy", typeof(Rigidbody2D), typeof(Animator), typeof(CircleCollider2D));
        // FX is a field that Wire filled with a hidden child, so the pop script stays asleep
        // there.
        var pop = Add<AlarmyPop>(alarmy.FX);
        // Each call makes a new child named Part0, Part1 or Part2; their rigidbodies go into the
        // list that Wire created empty.
        for (int i = 0; i < 3; i++) pop.parts.Add(Child(pop, "Part" + i).AddComponent<Rigidbody2D>());
        // The Animator is added before the object is shown, so the effect script wakes with it
        // present.
        Add<AlarmyFX>(alarmy.alarmy_fx).gameObject.AddComponent<Animator>().gameObject.SetActive(true);
        // The clock tells the monster apart by this tag.
        Make<Monster>("Monster", typeof(Animator), typeof(CircleCollider2D)).tag = "monster";
        // The surfaces that the clock meets, by the tags that it reads.
        foreach (var (name, tag) in new[] { ("Floor", "Untagged"), ("Spikes", "spyke"), ("Electricity", "electricity"), ("Coffee", "coffee") })
            new GameObject(name, typeof(CircleCollider2D), typeof(Animator)) { tag = tag };
        // A plain script object with no engine parts.
        Make<ShowMathlabScript>("HomeScreenManager");
        // The menu wakes when Make activates it, gets its Dialog child, and is switched off until
        // the camera script opens it.
        var gdpr = Make<GDPRMenu>("GDPRMenu", typeof(Animator));
        Chain(gdpr.transform, "Dialog");
        gdpr.gameObject.SetActive(false);
        universe.gdprMenu = gdpr;

        // Made inactive so the page width, timing, stage count, pages and dots are all set before
        // SwipeMenu wakes.
        var levels = Make<SwipeMenu>("SwipeMenu", false);
        levels.WW = 720;
        levels.time = 1;
        levels.countOfStages = 3;
        // With WW 720, pages 1 to 3 sit at x 0, 720 and 1440.
        for (int i = 0; i < levels.countOfStages; i++)
        {
            levels.menus.transform.Find("Page" + (i + 1)).localPosition = new Vector3(levels.WW * i, 0, 0);
            // Each dot is a new child, Dot1 to Dot3; its BToggle object joins the toggles list in
            // page order.
            levels.toggles.Add(Add<BToggle>(Child(levels, "Dot" + (i + 1))).gameObject);
        }
        // menus was hidden by Wire like every GameObject field, so it is shown before the menu
        // wakes.
        levels.menus.SetActive(true);
        levels.gameObject.SetActive(true);

        Make<FPS>("FPS", typeof(Text));
        Make<UnscaledTimeParticle>("PauseParticles", typeof(ParticleSystem));
    }

    /// <summary>A scene object with its engine parts and one script, woken (unless told not to) once it is wired.</summary>
    static T Make<T>(string name, params Type[] parts) where T : MonoBehaviour => Make<T>(name, true, parts);

    /// <summary>
    /// Waking is held back by deactivating the object before the script is added; activation then
    /// runs Awake with the fields already filled.
    /// </summary>
    static T Make<T>(string name, bool active, params Type[] parts) where T : MonoBehaviour
    {
        var g = new GameObject(name, parts);
        g.SetActive(false);
        var c = Add<T>(g);
        g.SetActive(active);
        return c;
    }

    /// <summary>The main menu prefab: the Mathlab menu with its home screen, the player screens and the parents' panels.</summary>
    static GameObject MainMenu(GameObject prefabs)
    {
        // The menu root is a template, so nothing built under it wakes until the setup controller
        // instantiates it.
        var menu = Template("MainMenuPanels", prefabs).transform;
        // Child with a path finds or makes the object under the menu root.
        var mathlab = Add<GarteRix>(Child(menu, "Mathlab"));
        // The home screen script shares the Mathlab object, so its own Wire-made homeGameScreen
        // child can be handed to the menu.
        var home = Add<SyranexHomeGameScreen>(mathlab.gameObject);
        mathlab._homeGamesPanel = home.homeGameScreen;
        Chain(mathlab.transform, "MathPanel/Scroll View/Viewport/Content", "MathPanel/LevelsTop/Progress/Fill");
        Hide(mathlab.transform, "MathPanel");
        // The settings labels are in the settings panel, the subscriber's page's labels in its panel.
        Nest(mathlab.settingsPanel, mathlab.settingsText.gameObject, mathlab.subsText.gameObject, mathlab.privacyText.gameObject, mathlab.faqText.gameObject);
        // After these moves the labels sit at Mathlab/settingsPanel/... and
        // Mathlab/_subscriptionPanel/..., the paths that Labels writes to.
        Nest(mathlab._subscriptionPanel, mathlab.subsPanelTopText.gameObject, mathlab.subsOtherText.gameObject);
        foreach (var body in new[] { "DataText", "UnsubscribeText", "BugText", "HelpText", "MoreSyranexText" })
            Hide(mathlab, "_helpPanel/Scroll View/Viewport/Content/" + body); // the FAQ answers stay folded until their item is pressed
        // A topic card's children include its progress fill, outline, loading image and stars.
        mathlab.TopicPrefab = Topic(prefabs, "Topic", "TopicName", "Progress/Fill", "ProgressImage", "ProgressText", "Outline", "LoadImage", "StarBackground", "Star 1", "Star 2", "Star 3");
        // These images start unlit, while the names, progress image and progress text stay as they
        // are.
        Off(mathlab.TopicPrefab.transform, "Progress/Fill", "Outline", "LoadImage", "StarBackground", "Star 1", "Star 2", "Star 3");
        mathlab.LevelPrefab = Topic(prefabs, "Level", "TopicName", "TopicImage", "Shadow", "Outline", "OutlineEmpty", "StarBackground", "Star 1", "Star 2", "Star 3");
        // On a level card the outline and stars start unlit; OutlineEmpty, the shadow and the
        // image stay on.
        Off(mathlab.LevelPrefab.transform, "Outline", "StarBackground", "Star 1", "Star 2", "Star 3");
        // Level cards also carry a ToggleGroup.
        mathlab.LevelPrefab.AddComponent<ToggleGroup>();
        mathlab.SubtopicPrefab = Topic(prefabs, "Subtopic", "TopicName", "TopicImage", "Toggle", "StarBackground", "Star 1", "Star 2", "Star 3");
        Off(mathlab.SubtopicPrefab.transform, "StarBackground", "Star 1", "Star 2", "Star 3");
        mathlab.subsPrefab = Subscription(prefabs);
        // The game button template gets a Button so the home screen's copies can be clicked.
        home.gameButton = Template("GameButton", prefabs);
        home.gameButton.AddComponent<Button>();

        // From here on creator is the form's container, not the script's object.
        var creator = Add<SyranexPlayerCreator>(Child(menu, "PlayerCreator")).transform.Find("CreatePlayerScreen/Container");
        // The grade counter starts at 0, and the three images below start unlit.
        creator.Find("Grade/NumberText").GetComponent<TMPro.TextMeshProUGUI>().text = "0";
        creator.Find("Gender/GirlImage").GetComponent<Image>().enabled = false;
        creator.Find("Gender/NoGenderImage").GetComponent<Image>().enabled = false;
        creator.Find("Subject/ProgImage").GetComponent<Image>().enabled = false;
        // creator.parent is CreatePlayerScreen; the whole creation form starts closed.
        creator.parent.gameObject.SetActive(false);
        Hide(Add<SyranexPickPlayer>(Child(menu, "PickPlayer")), "PickPlayerPanel");
        var stats = Add<SyranexStatistics>(Child(menu, "Statistics"));
        // Classroom and statistics scripts share one object.
        var classroom = Add<SyranexGoogleClassroom>(stats.gameObject);
        classroom.GoogleClassroomTogglePrefab = Template("ClassroomToggle", prefabs);
        classroom.GoogleClassroomTogglePrefab.AddComponent<Toggle>();
        // Each classroom toggle copy shows its name through this Text.
        Child(classroom.GoogleClassroomTogglePrefab.transform, "Label").AddComponent<Text>();
        // The classroom panel holds the class list, the waiting signs, the two tabs and their panels; the lists stay shown inside.
        Nest(classroom.ClassRoomPanel, classroom.ClassroomsContent, classroom.ClassroomWaitingIndicator, classroom.StudentWaitingIndicator,
            classroom.StudentsToggle.gameObject, classroom.AnnounmentToggle.gameObject, classroom.StudentProgressPanel, classroom.AnnouncementPanel);
        // Students and the "no students" notice both sit inside the progress tab's panel.
        Nest(classroom.StudentProgressPanel, classroom.StudentsContent, classroom.NoStudentsFoundText.gameObject);
        Nest(classroom.AnnouncementPanel, classroom.AnnouncementTitleText.gameObject, classroom.AnnouncementBodyText.gameObject,
            classroom.AnnouncementStatus.gameObject, classroom.ShareToGoogleButton.gameObject);
        // Wire hid every GameObject field, so the two lists are switched back on.
        classroom.ClassroomsContent.SetActive(true);
        classroom.StudentsContent.SetActive(true);
        var display = Add<SyranexStatsDisplayCreator>(Child(stats.transform, "StatsPanel"));
        // Many makes children numbered from 0: SubjectStats0 and SubjectStats1 here, WeekStats0 to
        // WeekStats3 below.
        display._subjectStats = Many<SyranexSubjectStats>(display.transform, "SubjectStats", 2);
        display._subjectDistribution = Many<SyranexSubjectStats>(display.transform, "SubjectDistribution", 2);
        display._weeklyStats = Many<SyranexWeekStatsDisplay>(display.transform, "WeekStats", 4);
        // The skill and period toggles (a group each; Strong and Weekly on), the skill rows' list and templates, the graphs and the edit-player button.
        foreach (var (group, names) in new[] { ("SkillGroup", new[] { "Strong", "Good", "Weak" }), ("PeriodGroup", new[] { "Weekly", "Monthly", "Quarterly" }) })
        {
            // One ToggleGroup per group object keeps a single toggle on within that group.
            var toggles = Child(display, group).AddComponent<ToggleGroup>();
            foreach (var name in names)
            {
                var toggle = Child(display, name + "Toggle").AddComponent<Toggle>();
                // Only the first name in each list starts on: Strong and Weekly.
                toggle.isOn = name == names[0];
                toggle.group = toggles;
                // The handler name is built from the toggle's name, for example Monthly wires to
                // SetMonthly on the statistics script. isOn is set before this wiring, so the
                // starting state calls no handler.
                Engine.Wire(toggle.onValueChanged, stats, "Set" + name);
            }
        }
        Chain(display.transform, "Ratings/Viewport/Content");
        stats.RatingsPrefab = Template("RatingsRow", prefabs);
        // Each ratings row shows the subtopic, average time and grade percentage as Unity UI texts
        // under Panel.
        foreach (var part in new[] { "Subtopic", "TimeAverage", "GradePercentage" }) Child(stats.RatingsPrefab.transform, "Panel/" + part).AddComponent<Text>();
        stats.RatingsEndPrefab = Template("RatingsEnd", prefabs);
        // The progress graph gets 12 points and each question-style series 3, all at height 0;
        // Program's Show prints these heights.
        foreach (var (series, columns) in new[] { ("ProgressGraph/Series", 12), ("QuestionStyleGraph/Series1", 3), ("QuestionStyleGraph/Series2", 3) })
        {
            var points = Child(display.transform, series).AddComponent<WMG_Series>().pointValues;
            // Points sit at x 1 to columns, for example 1, 2, 3 for a question-style series.
            for (int i = 0; i < columns; i++) points.Add(new Vector2(i + 1, 0));
        }
        // Column labels are children 0 to 11 showing 1 to 12.
        for (int i = 0; i < 12; i++) Child(display.transform, "ProgressGraph/ColumnNumbers/" + i).AddComponent<Text>().text = (i + 1).ToString();
        // The edit button on the statistics panel calls the Mathlab menu script, not the
        // statistics one.
        Engine.Wire(Child(display, "EditPlayerButton").AddComponent<Button>().onClick, mathlab, "OpenUpdatePlayerPageFromStatistics");
        // Hidden only after its toggles and graphs are wired.
        display.gameObject.SetActive(false);

        var shop = Add<SyranexShop>(Child(menu, "Shop"));
        // Each shop item's bar fills against its own question count: 5, 15 or 30.
        foreach (var (size, count) in new[] { ("small", 5), ("medium", 15), ("large", 30) })
        {
            var bar = Add<SyranexProgressBar>(Child(shop.transform, "ShopPanel/ItemPanel/" + size));
            bar.MaxQuestions = count;
            Chain(bar.ProgressBar, "Fill");
        }
        Hide(shop, "ShopPanel");
        var freeMode = Add<SyranexFreeMode>(Child(menu, "FreeMode"));
        // Starts null, whatever Wire may have put there.
        freeMode.subsGenerated = null;
        Hide(freeMode, "_freeModePanel/ContinueToGamePanel");
        Hide(Add<SyranexTerms>(Child(menu, "Terms")), "TermsPanel");
        var benefits = Add<SyranexBenefitsSignup>(Child(menu, "BenefitsSignup")).transform.Find("BenefitsOfSignup");
        // All three benefit screens start hidden, including the first.
        for (int i = 0; i < 3; i++) benefits.Find("ScreenShot" + (i + 1)).gameObject.SetActive(false);
        Hide(Add<SyranexUpdateUser>(Child(menu, "UpdateUser")), "UpdateUserPanel");
        var crossPromotion = Add<SyranexCrossPromotion>(Child(menu, "CrossPromotion"));
        Chain(crossPromotion.transform, "CrossPromoPanel/Scroll View/Viewport/Content");
        // The game list is filled at the start with the panel shown: its texts are found among the active children.
        crossPromotion.CrossPromotionPrefab = Template<SyranexCrossPromotionElement>("CrossPromotionGame", prefabs).gameObject;
        Child(crossPromotion.CrossPromotionPrefab.transform, "Text").AddComponent<Text>();
        return menu.gameObject;
    }

    /// <summary>The labels that the localisation finds by the text they hold, holding the key texts of the language files.</summary>
    static void Labels(Transform r, Transform m, Transform ui, Transform p)
    {
        // Shorthand root for the statistics labels below.
        var s = m.Find("Statistics/StatsPanel/StatsContainer");
        // Every path must already hold a TextMeshProUGUI; otherwise GetComponent returns null and
        // the assignment throws. Roots: r registration, m main menu, ui canvas, s statistics
        // container, p Prefabs.
        foreach (var (root, path, text) in new[] {
            (r, "_signinScreen/TitleText", "Sign in"), (r, "_signinScreen/ForgotPasswordButton/Text", "Forgot password?"), (r, "_signinScreen/SigninButton/Text", "SIGN IN"),
            (r, "_signinScreen/ForgotPasswordPanel/TitleText", "Reset password"), (r, "_signinScreen/ForgotPasswordPanel/ForgotText", "Forgot your password?"),
            (r, "_signinScreen/ForgotPasswordPanel/InfoText", "Type your email and we will send you a new password."),
            (r, "_signinScreen/ForgotPasswordPanel/ForgottenPasswordField/Placeholder", "Email"), (r, "_signinScreen/ForgotPasswordPanel/ResetButton/Text", "RESET"),
            (r, "_createAccountScreen/TitleText", "Create an account"), (r, "_createAccountScreen/PasswordField/Placeholder", "Password (6 characters or more)"),
            (r, "_createAccountScreen/EmailField/Placeholder", "Email"), (r, "_createAccountScreen/AlreadyHaveAccountButton/Text", "I already have an account"),
            (r, "_createAccountScreen/TermsToggle/Label", "I accept the terms"), (r, "_createAccountScreen/CreateAccountButton/Text", "CREATE ACCOUNT"),
            (ui, "ParentalControl/ParentCheckPanel/TitleText", "Ask a grown-up"), (ui, "ParentalControl/ParentCheckPanel/InfoText", "Slide the right bar all the way to continue."),
            (m, "Terms/TermsPanel/Panel/Text", "Terms and privacy"), (m, "Terms/TermsPanel/Panel/TermsYesButton/Text", "ACCEPT"),
            (m, "Terms/TermsPanel/Panel/TermsNoButton/Text", "DECLINE"), (m, "Terms/TermsPanel/Panel/TermsYesOnlyButton/Text", "OK"),
            (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot1/Banner/Text", "Why sign up?"), (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot1/Text (1)", "Keep your players on every device"),
            (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot1/Text (2)", "Follow your child's progress"), (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot1/Text (3)", "Get news about new games"),
            (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot1/Icons/IconsMore/Text", "and more"), (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot2/Banner/Text", "Learn while you play"),
            (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot2/EggPanel/Text", "Answer questions to hatch the egg!"),
            (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot3/Banner/Text", "See how your child is doing"), (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot3/Image1/Text", "Maths"),
            (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot3/Image2/Text", "Programming"), (m, "BenefitsSignup/BenefitsOfSignup/ScreenShot3/Image3/Text", "Weekly progress"),
            (m, "UpdateUser/UpdateUserPanel/InfoText", "Sign up to see the statistics."), (m, "UpdateUser/UpdateUserPanel/EmailField/Placeholder", "Email"),
            (m, "UpdateUser/UpdateUserPanel/PasswordField/Placeholder", "Password (6 characters or more)"), (m, "UpdateUser/UpdateUserPanel/BackButton/Text", "Back"),
            (m, "Mathlab/settingsPanel/settingsText", "Settings"), (m, "Mathlab/settingsPanel/subsText", "Subscription"), (m, "Mathlab/settingsPanel/privacyText", "Privacy"),
            (m, "Mathlab/settingsPanel/faqText", "Help"), (m, "Mathlab/_subscriptionPanel/subsPanelTopText", "Manage your subscription"),
            (m, "Mathlab/_subscriptionPanel/subsOtherText", "More from us"),
            (m, "PlayerCreator/CreatePlayerScreen/Container/Grade/Text", "Grade"), (m, "PlayerCreator/CreatePlayerScreen/Container/Subject/Text", "Subject"),
            (m, "PlayerCreator/CreatePlayerScreen/Container/Avatar/NicknameField/Placeholder", "Nickname"), (m, "PlayerCreator/CreatePlayerScreen/CreatePlayerButton/Text", "CREATE PLAYER"),
            (m, "PickPlayer/PickPlayerPanel/PickPlayer", "Pick a player"), (m, "PickPlayer/PickPlayerPanel/AddPlayerText", "Add a player"),
            (m, "PickPlayer/PickPlayerPanel/PickPlaterButton/Text", "PLAY"), (m, "Shop/ShopPanel/Avatar/Textbubble/Text", "Answer questions to win coins!"),
            (m, "FreeMode/_freeModePanel/ContinueToGamePanel/TitleText", "Welcome!"), (m, "FreeMode/_freeModePanel/ContinueToGamePanel/ContinueButton/Text", "CONTINUE"),
            (s, "Header/Text", "Statistics"), (s, "SummaryContainer/CorrectText", "Correct answers"), (s, "SummaryContainer/TotalQuestionsText", "Questions answered"),
            (s, "Scroll View/Viewport/Content/QuestionsDistribution/Title", "Questions per subject"), (s, "Scroll View/Viewport/Content/QuestionsDistribution/MathStats/Maths", "Maths"),
            (s, "Scroll View/Viewport/Content/QuestionsDistribution/ProgStats/Programming", "Programming"), (s, "Scroll View/Viewport/Content/Percentages/Title", "Correct per subject"),
            (s, "Scroll View/Viewport/Content/Percentages/MathStats/Maths", "Maths"), (s, "Scroll View/Viewport/Content/Percentages/ProgStats/Programming", "Programming"),
            (s, "Scroll View/Viewport/Content/4WeeksStats/Title", "Last 4 weeks"), (s, "Scroll View/Viewport/Content/4WeeksStats/ThisWeekText", "This week"),
            (p, "MathQuestionsPanel/RewardPanel/EndPanel/AvatarPanel/AvatarBackground/TextBubble/Text", "You did it!"),
            (p, "MathQuestionsPanel/CancelPanel/AvatarPanel/AvatarBackground/TextBubble/Text", "Do you want to stop?"),
            (p, "ProgQuestionsPanel/QuestionPanel/TutorialPanel/Background/CompleteButton/Text", "Continue") })
            root.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text = text;
        // The offer's time-limit label is a Unity UI text.
        p.Find("SubscribeBundle/TimeLimit/Text").GetComponent<Text>().text = "Time left today";
    }

    /// <summary>A topic, level or subtopic button of the Mathlab menu, with the children the menu fills.</summary>
    static GameObject Topic(GameObject prefabs, string name, params string[] children)
    {
        // Topic, Level and Subtopic all share SyranexTopic and differ only in their children and
        // the Button.
        var topic = Template<SyranexTopic>(name, prefabs).gameObject;
        if (name != "Subtopic") topic.AddComponent<Button>(); // a subtopic is chosen by its toggle
        // Children are made in the order listed, for example Progress and then its Fill.
        Chain(topic.transform, children);
        return topic;
    }

    /// <summary>The subscription offer that the free mode opens, with its deals.</summary>
    static GameObject Subscription(GameObject prefabs)
    {
        // The offer is a template under Prefabs; Mathlab's subsPrefab points at it.
        var offer = Template<SyranexAssetBundle>("SubscribeBundle", prefabs).transform;
        Chain(offer, "VideoBox", "BackButton", "TimeLimit/Text", "TimeLimit/TimeLimitText", "BottomButtons/PrivacyPolicy", "BottomButtons/Terms");
        string[] deals = { "monthly", "annual", "BuyOnlyThisBundle" };
        // The store's price list for these products (the bundle id of SyranexSettings before each small id).
        decimal[] prices = { 4.99m, 39.99m, 9.99m };
        // DealOrder follows the array order: monthly 0, annual 1, the single bundle 2.
        for (int i = 0; i < deals.Length; i++)
        {
            var deal = Add<SyranexDeal>(Child(offer, "Deals/" + deals[i]));
            deal.gameObject.AddComponent<Button>();
            deal.DealOrder = i;
            // Ids are the deal names in lower case, for example BuyOnlyThisBundle becomes
            // buyonlythisbundle. The iOS and Android ids are the same.
            deal.ProductIdSmallIOS = deal.ProductIdSmallAndroid = deals[i].ToLowerInvariant();
            // The key joins the store prefix to the Android id, for example
            // com.example.alarmy.annual priced 39.99; the index assignment replaces an existing
            // entry rather than adding a second one.
            Store.Prices["com.example.alarmy." + deal.ProductIdSmallAndroid] = prices[i];
            // Every deal gets its own price text and game icon children.
            Chain(deal.transform, "Price/PriceText", "GameIcon");
        }
        return offer.gameObject;
    }

    /// <summary>The maths question panel with its reward system.</summary>
    static GameObject MathQuestions(GameObject prefabs)
    {
        var panel = Template<SyranexQuestionsMath>("MathQuestionsPanel", prefabs).transform;
        // The hint creator shares the question panel's object.
        Add<SyranexVisualHintCreator>(panel.gameObject);
        Add<SyranexRewardSystemMath>(Child(panel, "RewardPanel"));
        var numbers = Add<SyranexQuestionSlider>(Child(panel, "QuestionPanel/Bar/Slider"));
        // The slider's value events feed both the number bar and the question script below.
        var slider = numbers.gameObject.AddComponent<Slider>();
        // The number marks and the keypad field paint their own Image: they hold no "Image" child.
        for (int i = 0; i <= 10; i++)
        {
            // Eleven marks, 0 to 10, each with a small and a big text child.
            Chain(panel, "QuestionPanel/Bar/NumbersSmall/" + i + "/Text", "QuestionPanel/Bar/NumbersBig/" + i + "/Text");
            Engine.HoldsAllChildren(Child(panel, "QuestionPanel/Bar/NumbersSmall/" + i));
        }
        var math = panel.GetComponent<SyranexQuestionsMath>();
        Engine.Wire(slider.onValueChanged, numbers, "ValueChange");
        // Moving the slider and typing into the keypad field both reach AlternativeValueChange on
        // the question script.
        Engine.Wire(slider.onValueChanged, math, "AlternativeValueChange");
        var field = Child(panel, "QuestionPanel/Textbox/InputField");
        Engine.HoldsAllChildren(field);
        Engine.Wire(field.AddComponent<InputField>().onValueChanged, math, "AlternativeValueChange");
        // The answer buttons and the keypad keys, with their art (the code reads the sprites' names) and the keys' digits.
        var art = Resources.Load<Sprite>("Syranex/Images/ButtonStd");
        // For example, the first path becomes
        // QuestionPanel/MultiplechoiceDone/Answers2/AnswerButton2_1/Image.
        foreach (var button in new[] { "2/AnswerButton2_1", "2/AnswerButton2_2", "3/AnswerButton3_1", "3/AnswerButton3_2", "3/AnswerButton3_3" })
            panel.Find("QuestionPanel/MultiplechoiceDone/Answers" + button + "/Image").GetComponent<Image>().sprite = art;
        foreach (var key in new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "Decimal", "Delete" })
        {
            // Single-character keys map to Number0 to Number9; the other two map to DecimalButton
            // and DeleteButton.
            var button = panel.Find("QuestionPanel/Textbox/IndexPanel/" + (key.Length == 1 ? "Number" + key : key + "Button"));
            button.GetComponent<Image>().sprite = art;
            // Digit keys show their digit; the decimal and delete keys get an empty text.
            Child(button, "Text").AddComponent<TMPro.TextMeshProUGUI>().text = key.Length == 1 ? key : "";
        }
        Chain(panel, "QuestionPanel/InfoPanel/ProgressContainer/Progress/Fill", "CancelPanel/AvatarPanel/ProgressContainer/Progress/Fill",
            "RewardPanel/EndPanel/AvatarPanel/ProgressContainer/Progress/Fill");
        // The question, cancel, start and end panels start closed until the question script opens
        // them.
        Hide(panel, "QuestionPanel", "CancelPanel", "RewardPanel/StartPanel", "RewardPanel/EndPanel");
        return panel.gameObject;
    }

    /// <summary>The programming question panel with its command panel, maze and reward system.</summary>
    static GameObject ProgQuestions(GameObject prefabs)
    {
        var panel = Template<SyranexQuestionsProg>("ProgQuestionsPanel", prefabs).transform;
        // The command panel, the hint creator and the question script all share the panel's
        // object.
        var commands = Add<SyranexProgrammingCommandPanel>(panel.gameObject);
        Add<SyranexVisualHintCreator>(panel.gameObject);
        Add<SyranexRewardSystemProg>(Child(panel, "RewardPanel"));
        // The three hearts under LiveHolder are what Program's maze drawing counts as lives.
        Chain(panel, "QuestionPanel/LiveHolder/Heart1", "QuestionPanel/LiveHolder/Heart2", "QuestionPanel/LiveHolder/Heart3",
            "QuestionPanel/CommandPanel/ConsoleView/Viewport/Content/Lines", "QuestionPanel/InfoPanel/ProgressContainer/Progress/Fill",
            "CancelPanel/AvatarPanel/ProgressContainer/Progress/Fill", "RewardPanel/ProgEndPanel/AvatarPanel/ProgressContainer/Progress/Fill");
        // Four information children, numbered 0 to 3.
        for (int i = 0; i < 4; i++) Chain(panel, "QuestionPanel/InformationButton/" + i);
        // The prefab's labels: the error panel's button (localised by this text) and the panel that ends the course.
        Child(panel, "QuestionPanel/ErrorPanel/TryAgainButton/Text").AddComponent<TMPro.TextMeshProUGUI>().text = "Try again";
        Child(panel, "RewardPanel/ProgEndPanel/CompletionPanel/Text").AddComponent<TMPro.TextMeshProUGUI>().text = "Course completed!";
        // The error and tutorial panels are hidden inside the question panel, which is hidden too,
        // so showing the question panel alone leaves them closed.
        Hide(panel, "QuestionPanel/ErrorPanel", "QuestionPanel/TutorialPanel", "QuestionPanel", "CancelPanel", "RewardPanel/StartPanel", "RewardPanel/ProgEndPanel");
        // Each command template lists its children in the order the command panel reads them, for
        // example IndexCom's Background, Frame, Text, 3, 4, 5, Count.
        commands.PictureCom = Command(prefabs, "PictureCom", "Background", "Frame", "Picture");
        commands.HybridCom = Command(prefabs, "HybridCom", "Background", "Frame", "Picture", "Label");
        commands.TextCom = Command(prefabs, "TextCom", "Background", "Frame", "Text");
        commands.IndexCom = Command(prefabs, "IndexCom", "Background", "Frame", "Text", "3", "4", "5", "Count");
        commands.PictureConsoleLine = Command(prefabs, "PictureConsoleLine", "Number", "Line/Picture");
        commands.HybridConsoleLine = Command(prefabs, "HybridConsoleLine", "Number", "Line/Picture", "Line/Label");
        commands.TextConsoleLine = Command(prefabs, "TextConsoleLine", "Number", "Line/Text");
        commands.IndexPanel = Command(prefabs, "IndexPanel", "1/Text", "2/Text", "3/Text", "4/Text", "5/Text", "Delete");
        // The index panel's keys 1 to 5 show their digits as Unity UI texts; Delete gets none.
        for (int i = 1; i <= 5; i++) commands.IndexPanel.transform.Find(i + "/Text").gameObject.AddComponent<Text>().text = i.ToString();
        // The tutorial hand is a bare template with no components added.
        commands.TotuHandPrefab = Template("TutorialHand", prefabs);
        return panel.gameObject;
    }

    /// <summary>A programming command, console line or index template, its children in the order the command panel reads them.</summary>
    static GameObject Command(GameObject prefabs, string name, params string[] children)
    {
        // Every command, console line and index template gets a Button, including the console
        // lines.
        var command = Template(name, prefabs);
        command.AddComponent<Button>();
        Chain(command.transform, children);
        return command;
    }

    /// <summary>A prefab template: active itself, asleep under the inactive prefab root until it is instantiated.</summary>
    static GameObject Template(string name, GameObject prefabs)
    {
        var g = new GameObject(name);
        // Passing false keeps the template's local position instead of recomputing it from world
        // space.
        g.transform.SetParent(prefabs.transform, false);
        return g;
    }

    /// <summary>
    /// The script is added and wired on a template that already sits under the inactive root, so it
    /// does not wake.
    /// </summary>
    static T Template<T>(string name, GameObject prefabs) where T : MonoBehaviour => Add<T>(Template(name, prefabs));

    static T Add<T>(GameObject g) where T : MonoBehaviour
    {
        // Wire runs straight after AddComponent. On an inactive object this is before Awake, so
        // the script first wakes with its fields filled.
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
        // Deactivated before it is parented and scripted, so the script cannot wake before Wire
        // has run.
        var g = new GameObject(name);
        g.SetActive(false);
        g.transform.SetParent(parent, false);
        var c = Add<T>(g);
        // Under an inactive parent, such as the canvas during Game, this only marks the object
        // active.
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
        // Walks from the script's own class up to MonoBehaviour, taking each level's declared
        // fields, so inherited private fields are reached too.
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Skips fields that already hold a value, unless the value is a Unity object that
                // has been destroyed. Also skips NonSerialized fields and private fields without
                // SerializeField.
                if (f.GetValue(c) != null && !(f.GetValue(c) is UnityEngine.Object o && !o) || f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                var type = f.FieldType;
                // Transform fields are left as they are.
                if (type == typeof(Transform)) continue;
                // The child takes the field's exact name, for example a GameObject field named
                // Panel becomes a hidden child Panel.
                if (type == typeof(GameObject)) { var g = Child(c, f.Name); g.SetActive(false); f.SetValue(c, g); }
                else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Engine).Assembly && !type.IsAbstract)
                    f.SetValue(c, Child(c, f.Name).AddComponent(type));
                else if (type == typeof(string)) f.SetValue(c, "");
                else if (type.IsArray) f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(type) || type.IsSerializable && !type.IsValueType && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(Engine).Assembly)
                    f.SetValue(c, Activator.CreateInstance(type));
            }
    }

    /// <summary>
    /// Always makes a new child; calling it twice with the same name gives two children with that
    /// name.
    /// </summary>
    static GameObject Child(Component c, string name)
    {
        var g = new GameObject(name);
        g.transform.SetParent(c.transform, false);
        return g;
    }

    /// <summary>
    /// Resolves a slash path from the parent with Transform.Find, which makes any missing step.
    /// </summary>
    static GameObject Child(Transform parent, string path) => parent.Find(path).gameObject;

    /// <summary>Makes the children on these paths, as a scene holds them where the code reads them by index.</summary>
    static void Chain(Transform root, params string[] paths)
    {
        // The lookups run in list order, so children made here are appended in that order; for
        // example Heart1, Heart2 and Heart3 become indices 0, 1 and 2 under a LiveHolder that had
        // no children.
        foreach (var path in paths) root.Find(path);
    }

    /// <summary>Turns off the images on these paths (outlines, stars, fills), as the prefab holds them until the code lights them.</summary>
    static void Off(Transform root, params string[] paths)
    {
        // Adds a new Image to each object and disables it, rather than disabling an Image that is
        // already there.
        foreach (var path in paths) root.Find(path).gameObject.AddComponent<Image>().enabled = false;
    }

    /// <summary>Hides the panels on these paths, as the scene keeps them until the code shows them.</summary>
    static void Hide(Component root, params string[] paths)
    {
        // The path is resolved from the component's object; only that object is switched off, so
        // its children keep their own active flags.
        foreach (var path in paths) root.transform.Find(path).gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves existing objects under a new parent without changing their local positions; their
    /// active flags stay as they were.
    /// </summary>
    static void Nest(GameObject parent, params GameObject[] children)
    {
        foreach (var child in children) child.transform.SetParent(parent.transform, false);
    }

    /// <summary>
    /// Children are named name plus index from 0, for example WeekStats0 to WeekStats3 for a count
    /// of 4, and each script is wired as it is added.
    /// </summary>
    static T[] Many<T>(Transform parent, string name, int count) where T : MonoBehaviour
    {
        var all = new T[count];
        for (int i = 0; i < count; i++) all[i] = Add<T>(Child(parent, name + i));
        return all;
    }
}
