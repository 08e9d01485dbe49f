/*
 * Holds project-wide settings as a Unity ScriptableObject asset. These include connection flags,
 * account and build identifiers, the current question-entity selection, and avatar, coin and icon
 * entries. The nested serializable classes each describe one entry: a named image path, a themed
 * interface element with an optional image and font, or a sentence in four languages.
 * SetupAvatarLists fills the three avatar pose lists with default entries only where a list is
 * still null, so lists already stored in the asset are kept. Sprite and font references are
 * properties rather than fields, so Unity does not save them with the asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class SyranexSettings : ScriptableObject
{
    /// <summary>
    /// Top-level category of the entity being asked about; CurrectState below holds the selected
    /// category.
    /// </summary>
    public enum QuestionEntityState
    {
        Character,
        Powerup,
        Obstacle,
        Pathway,
        Location,
        Misc
    }
    /// <summary>
    /// Variant within a category, stored separately for characters and obstacles in
    /// CurrectStateCharacter and CurrectStateObstacle.
    /// </summary>
    public enum SubQuestionEntityState
    {
        Standard,
        Height
    }

    public const string VERSION = "1.9.2 (3)";

    // Online or offline
    public bool TestServerEnabled = false;
    public bool LocalHost = false;

    public string UnityVersion;
    public string SyranexLogLevel;
    //Syranex Credentials
    public string SyranexGameName;
    public string SyranexAccountName;
    public string SyranexAccountPassword;
    public string SyranexBundleIdIOS;
    public string SyranexBundleIdAndroid;

    public string AppsflyerDevkey;
    public string AppsflyerIosAppId;
    public string AppsflyerAndroidPackageName;


    /// <summary>
    /// These initializers give the values of a newly created asset; values saved in an existing
    /// asset replace them on load.
    /// </summary>
    public QuestionEntityState CurrectState = QuestionEntityState.Character;
    public SubQuestionEntityState CurrectStateCharacter = SubQuestionEntityState.Standard;
    public SubQuestionEntityState CurrectStateObstacle = SubQuestionEntityState.Standard;


    // GameIcon
    public QuestionEntity GameIcon;

    /// <summary>
    /// Kinds of interface element a CustomInterfaceEntity can restyle; None is the first value, so
    /// it is what an unset field of this type holds.
    /// </summary>
    public enum InterfaceType
    {
        None,
        Button,
        RedButton,
        GreenButton,
        ToggleButton,
        ButtonShadow,
        Background,
        InputField,
        LightText,
        DarkText,
        Arrow,
        ArrowShadow,
        Currency
    }

    // Currency
    public QuestionEntity Coin;
    public QuestionEntity DefaultCoin;

    // Avatars
    public enum AvatarPose
    {
        Normal,
        Happy,
        Pointing
    }
    public AvatarPose CurrentAvatarPose = AvatarPose.Normal;
    public List<QuestionEntity> Avatars;
    /// <summary>
    /// Each list is checked on its own, so a null list is rebuilt even if the others were already
    /// set, while an empty but non-null list stays empty. Every list receives the same four names
    /// in the same order, so one index names the same avatar in every pose list.
    /// </summary>
    public void SetupAvatarLists(){
        if(Avatars == null){
            Avatars = new List<QuestionEntity>();
            QuestionEntity avatarA = new QuestionEntity("Bob", "Syranex/Avatars/LearnLab - Avatar A");
            Avatars.Add(avatarA);
            QuestionEntity avatarB = new QuestionEntity("George", "Syranex/Avatars/LearnLab - Avatar B");
            Avatars.Add(avatarB);
            QuestionEntity avatarC = new QuestionEntity("Dennis", "Syranex/Avatars/LearnLab - Avatar C");
            Avatars.Add(avatarC);
            QuestionEntity avatarD = new QuestionEntity("Shrek", "Syranex/Avatars/LearnLab - Avatar D");
            Avatars.Add(avatarD);
        }
        if(AvatarsHappy == null){
            AvatarsHappy = new List<QuestionEntity>();
            QuestionEntity avatarAH = new QuestionEntity("Bob", "Syranex/Avatars/LearnLab - Avatar A");
            AvatarsHappy.Add(avatarAH);
            QuestionEntity avatarBH = new QuestionEntity("George", "Syranex/Avatars/LearnLab - Avatar B");
            AvatarsHappy.Add(avatarBH);
            QuestionEntity avatarCH = new QuestionEntity("Dennis", "Syranex/Avatars/LearnLab - Avatar C");
            AvatarsHappy.Add(avatarCH);
            QuestionEntity avatarDH = new QuestionEntity("Shrek", "Syranex/Avatars/LearnLab - Avatar D");
            AvatarsHappy.Add(avatarDH);
        }
        if(AvatarsPointing == null){
            AvatarsPointing = new List<QuestionEntity>();
            QuestionEntity avatarAP = new QuestionEntity("Bob", "Syranex/Avatars/LearnLab - Avatar A");
            AvatarsPointing.Add(avatarAP);
            QuestionEntity avatarBP = new QuestionEntity("George", "Syranex/Avatars/LearnLab - Avatar B");
            AvatarsPointing.Add(avatarBP);
            QuestionEntity avatarCP = new QuestionEntity("Dennis", "Syranex/Avatars/LearnLab - Avatar C");
            AvatarsPointing.Add(avatarCP);
            QuestionEntity avatarDP = new QuestionEntity("Shrek", "Syranex/Avatars/LearnLab - Avatar D");
            AvatarsPointing.Add(avatarDP);
        }
    }
    public List<QuestionEntity> AvatarsHappy;
    public List<QuestionEntity> AvatarsPointing;

    [System.Serializable]
    public class QuestionEntity
    {
        public string Name;
        public string ImagePath;
        /// <summary>
        /// Unity does not serialize auto-properties, so Image is null after load until some code
        /// assigns it.
        /// </summary>
        public Sprite Image { get; set; }

        public QuestionEntity(string name, string imagePath)
        {
            Name = name;
            ImagePath = imagePath;
        }
    }

    [System.Serializable]
    public class CustomInterfaceEntity{
        public string Name;
        public InterfaceType CustomInterfaceType;
        public string CustomImagePath;
        public Color CustomImageTint;
        public string CustomFontPath;
        public Color CustomFontTint;

        /// <summary>
        /// Set by the constructor from whether a path was passed: a null path means unused, while
        /// an empty string still counts as used.
        /// </summary>
        public bool UsesImage = false;
        public bool UsesFont = false;
        /// <summary>
        /// Like QuestionEntity.Image, these properties are not serialized and start null after
        /// load.
        /// </summary>
        public Sprite CustomImage { get; set; }
        public Font CustomFont { get; set; }

        public CustomInterfaceEntity(string name, InterfaceType interfaceType, string imagePath, Color imageTint, string fontPath, Color fontTint){
            Name = name;
            CustomInterfaceType = interfaceType;
            CustomImagePath = imagePath;
            CustomImageTint = imageTint;
            CustomFontPath = fontPath;
            CustomFontTint = fontTint;

            if(imagePath != null) UsesImage = true;
            if(fontPath != null) UsesFont = true;
        }
    }

    [System.Serializable]
    public class CustomSentence{
        /// <summary>
        /// One text per supported language; GetLocalisedSentence chooses among them.
        /// </summary>
        public string EnglishSentence;
        public string DanishSentence;
        public string NorwegianSentence;
        public string SwedishSentence;

        public CustomSentence(string englishSentence, string danishSentence, string norwegianSentence, string swedishSentence){
            EnglishSentence = englishSentence;
            DanishSentence = danishSentence;
            NorwegianSentence = norwegianSentence;
            SwedishSentence = swedishSentence;
        }

        /// <summary>
        /// Any language other than Danish, Norwegian or Swedish falls back to the English text. For
        /// example, German returns EnglishSentence.
        /// </summary>
        public string GetLocalisedSentence(SystemLanguage language){
            string sentenceToLocalise = "";

            switch(language){
                default:
                    sentenceToLocalise = EnglishSentence;
                    break;
                case SystemLanguage.Danish:
                    sentenceToLocalise = DanishSentence;
                    break;
                case SystemLanguage.Norwegian:
                    sentenceToLocalise = NorwegianSentence;
                    break;
                case SystemLanguage.Swedish:
                    sentenceToLocalise = SwedishSentence;
                    break;
            }

            // Turns the two-character sequence backslash-n stored in the text into a real line
            // break, so "Line one\nLine two" shows on two lines. A null text for the chosen
            // language makes this call throw.
            return sentenceToLocalise.Replace("\\n", "\n");
        }
    }
}
