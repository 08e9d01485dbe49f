/*
 * Loads a per-language JSON table from Resources when this singleton component awakens, then uses
 * it to translate UI text. Awake keeps the first instance in Instance and runs Setup. Setup picks
 * the file named after the device's system language, decodes it into the shared _languageHash and
 * overwrites the public English string dictionaries from matching sections. Afterwards, callers
 * pass arrays or keyed dictionaries of TextMeshPro or legacy Text elements plus a
 * LocalisePanelTypes value, and the panel methods replace each element's text with the entry from
 * the section named after that value. Lookups that miss leave the original text in place and log a
 * warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Syranex;
using Syranex.Sdk;
using Syranex.Core;

using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class SyranexLocalisation : MonoBehaviour
{

    /// <summary>
    /// Set by the first component to run Awake; any later instance removes itself rather than
    /// replacing it.
    /// </summary>
    public static SyranexLocalisation Instance;
    
    /// <summary>
    /// Compile-time switch that Setup copies into ShouldLocaliseLanguage, so the property stays
    /// false on any instance whose Setup has not run.
    /// </summary>
    private const bool _localisationEnabled = true;
    /// <summary>
    /// Checked first by each translating method; when false they return the input unchanged or do
    /// nothing.
    /// </summary>
    public bool ShouldLocaliseLanguage{ get; private set;}

    #region  Public Localise Dictionaries
    //* Reward texts
    public Dictionary<string, string> RewardTexts = new Dictionary<string, string>() {
        { "jackpot", "the Jackpot!" },
        { "goldsmall", "30 coins"},
        { "goldmedium", "120 coins"},
        { "goldlarge", "300 coins"},
        { "20 Correct Answers", "20 Correct Answer" },
        { "5 Correct Answers", "5 Correct Answers" },
        { "15 Correct Answers", "15 Correct Answers" },
        { "30 Correct Answers", "30 Correct Answers" }
    };

    //* Question type texts
    public Dictionary<string, string> QuestionTypeTexts = new Dictionary<string, string>() {
        { "currencygoal", "Answer {0} questions. Win {1} coins{2}" },
        { "currencygoalsingle", "Answer {0} question. Win {1} coins{2}" },
        { "fixedreward", "Answer {0} questions. Win {1}" },
        { "fixedrewardsingle", "Answer {0} question. Win {1}" },
        { "singlequestion", "Answer questions to win more coins" },
        { "revive", " to revive" },
        { "revivereward", "I need to revive !!\nCould you help me?" }
    };
    /// <summary>
    /// Filled from the PickPlayerPanel section in Setup, not from a section with a matching name.
    /// </summary>
    public Dictionary<string, string> GradeTexts = new Dictionary<string, string>() { { "GRADE", "GRADE" } };
    /// <summary>
    /// Filled from the Subscription section in Setup; a key that section lacks keeps the English
    /// default and is reported.
    /// </summary>
    public Dictionary<string, string> SubscriptionTexts = new Dictionary<string, string>() { { "with", "with" } };


    //* Statistics related texts
    public Dictionary<string, string> StatsTexts = new Dictionary<string, string>() {
        { "Weekly", "Weekly" },
        { "Monthly", "Monthly" },
        { "Quarterly", "Quarterly" },
        { "Questions", "Questions" },
        { "Parents", "Parents" }
    };

    //* Menu page related texts
    public Dictionary<string, string> MenuTexts = new Dictionary<string, string>() {
        { "helptext", "" },
        { "privacytext", "" },
        { "supporttext", "" }
    };

    //* Mathlab texts
    public Dictionary<string, string> MathlabTexts = new Dictionary<string, string>(){
        { "mysteryquestions", "Start Here" },
        { "Level", "Level" },
        { "Math", "Math" },
        { "Prog", "Coding Skills" }
    };

    //* Error texts
    public Dictionary<string, string> ErrorTexts = new Dictionary<string, string>() {
        { "Error", "Error"},
        { "Invalid email", "Invalid email"},
        { "Email not found", "Email not found"},
        { "Password mismatch", "Password mismatch"},
        { "Player exist", "Player exist"},
        { "An error occured..", "An error occured.."},
        { "Please check your internet connection", "Please check your internet connection"},
        { "Please check your email", "Please check your email"},
        { "NoServer", "Could not connect to our server" }
    };

    //* Shop texts
    public Dictionary<string, string> ShopTexts = new Dictionary<string, string>() {
        { "jackpot", "20 Correct Answer" },
        { "goldsmall", "5 Correct Answers"},
        { "goldmedium", "15 Correct Answers"},
        { "goldlarge", "30 Correct Answers"}
    };


    /// <summary>
    /// Overwritten in Setup from the ProgPanel section; keys must match the file exactly, including
    /// spaces such as "Try again".
    /// </summary>
    public Dictionary<string, string> ProgPanelTexts = new Dictionary<string, string>() {
        { "completed", "Code complete" },
        { "failed", "Code incomplete"},
        { "moveright", "MoveRight"},
        { "moveleft", "MoveLeft"},
        { "moveup", "MoveUp"},
        { "movedown", "MoveDown"},
        { "moveforward", "MoveForward"},
        { "turnleft", "TurnLeft"},
        { "turnright", "TurnRight"},
        { "Try again", "Try again"},
        { "Tutorial completed!", "Tutorial completed!"},
        { "LevelUp", "Level up"}
    };

    /// <summary>
    /// Overwritten from the QuestionFlow section; any key the section lacks keeps the English
    /// default shown here and is logged.
    /// </summary>
    public Dictionary<string, string> QuestionFlowTexts = new Dictionary<string, string>() {
        { "gameover", "GAME OVER"},
        { "textBubble", "Fill in the bar to"},
        { "oneQuestion", "Question"},
        { "multiQuestions", "Questions"},
        { "revive", "REVIVE"},
        { "play", "PLAY"},
        { "play again", "PLAY again"},
        { "game unlock", "GAME UNLOCK"},
        { "coins", "COINS"},
        { "amazing", "AMAZING"},
        { "Well Done!", "Well Done!"},
        { "Quit?", "Quit?"}
    };
    #endregion

    /// <summary>
    /// The decoded language file, whose section names map to Hashtables of source text to
    /// translation. It stays null if the file is missing or does not decode. In that case the
    /// Change methods return their input, and the panel methods fail inside their try blocks and
    /// only log.
    /// </summary>
    private Hashtable _languageHash = null;
    
    //* Enumerator for Unity UI elements
    public enum LocalisePanelTypes
    {
        /// <summary>
        /// Each name is turned into the section key through ToString, so renaming a member means
        /// renaming the matching section in every language file.
        /// </summary>
        InitialScreen,
        SkipSignupScreen,
        SigninScreen,
        CreateAccountScreen,
        ShopPanel,
        RewardPanel,
        QuestionPanel,
        RegisterPlayerPanel,
        PickPlayerPanel,
        StatsPanel,
        UpdateUserPanel,
        MenuPanel,
        MathlabPanel,
        MathLabTopics,
        Geometry,
        Errors,
        ProgPanel,
        Subscription,
        SubscriptionAssetBundle,
        QuestionFlow,
        SettingsPanel,
        FAQPanel
    }

    /// <summary>
    /// Only the instance that becomes Instance runs Setup, so the public dictionaries are
    /// translated once rather than by every copy of the component.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            Setup();
        }
        else
        {
            UnityEngine.Debug.LogWarning("Multiple instances of SyranexLocalisation detected. Removing this one.");
            // Destroy(this) removes only this component, leaving its GameObject and that object's
            // other components in place.
            Destroy(this);
        }
    }

    /// <summary>
    /// Translates one word through the Geometry section: a word that section maps comes back as its
    /// mapped value, and any other word comes back unchanged, as it also does while _languageHash
    /// is null.
    /// </summary>
    public string ChangeGeometryQuestionText(string word)
    {
        if (!ShouldLocaliseLanguage)
        {
            return word;
        }

        string localisedWord = word;

        if (_languageHash != null)
        {
            // The Hashtable indexer yields null for a missing section, so a file without Geometry
            // falls through to returning the word; a section value that is not a Hashtable throws
            // InvalidCastException, which this method does not catch.
            Hashtable geometryTexts = (Hashtable)_languageHash["Geometry"];
            if (geometryTexts != null && geometryTexts.ContainsKey(word))
            {
                localisedWord = geometryTexts[word].ToString();
            }
        }

        return localisedWord;
    }

    /// <summary>
    /// Same lookup as ChangeGeometryQuestionText against the MathLabTopics section; the Count check
    /// makes an empty section behave like a missing one.
    /// </summary>
    public string ChangeMathTopicText(string word)
    {
        if (!ShouldLocaliseLanguage)
        {
            return word;
        }

        string localisedWord = word;

        if (_languageHash != null)
        {
            Hashtable mathTopicsText = (Hashtable)_languageHash["MathLabTopics"];
            if (mathTopicsText != null && 
                mathTopicsText.Count > 0 && 
                mathTopicsText.ContainsKey(word))
            {
                localisedWord = mathTopicsText[word].ToString();
            }
        }

        return localisedWord;
    }

    //* Sets up the locailsation (requires SyranexSetup)
    void Setup()
    {
        // Settings are fetched before the language file is read; when no setup controller exists,
        // the settings asset is loaded straight from Resources instead.
        if (SyranexSetupController.Instance != null)
        {
            SyranexSetupController.Instance.GetSyranexSettings();               
        }
        else
        {
            SyranexSettings syranexSettings = (SyranexSettings)Resources.Load("Syranex/SyranexSettings", typeof(SyranexSettings));
        }

        // The language name comes from the device's system setting, not from the settings loaded
        // above.
        string language = GetLanguage();
        ShouldLocaliseLanguage = _localisationEnabled;
        
        if (ShouldLocaliseLanguage)
        {
            // Resources.Load takes the path without extension, so "French" loads
            // Syranex/Localisation/French.
            TextAsset JSONObject = (TextAsset)Resources.Load("Syranex/Localisation/"+ language, typeof(TextAsset));

            // A missing file leaves _languageHash null while ShouldLocaliseLanguage stays true, so
            // later panel calls throw and log inside their own try blocks.
            if (JSONObject != null)
            {
                // Decode the JSON into a hashtable
                _languageHash = (Hashtable)Syranex.Core.JsonTools.Json.JsonDecode(JSONObject.text);

                // If the language was found, localise all the elements
                if (_languageHash != null)
                {
                    // Section names do not always match the dictionary names: ShopPanel feeds
                    // RewardTexts, PickPlayerPanel feeds GradeTexts and RewardPanel feeds
                    // QuestionTypeTexts. ShopTexts is not passed here, so it keeps its declared
                    // values. A missing section arrives as null and is reported by the catch in
                    // LocaliseDictionary.
                    LocaliseDictionary((Hashtable)_languageHash["ShopPanel"], RewardTexts);
                    LocaliseDictionary((Hashtable)_languageHash["StatsPanel"], StatsTexts);
                    LocaliseDictionary((Hashtable)_languageHash["MathlabPanel"], MathlabTexts);

                    LocaliseDictionary((Hashtable)_languageHash["MenuPanel"], MenuTexts);

                    LocaliseDictionary((Hashtable)_languageHash["PickPlayerPanel"], GradeTexts);

                    LocaliseDictionary((Hashtable)_languageHash["RewardPanel"], QuestionTypeTexts);
                    LocaliseDictionary((Hashtable)_languageHash["Errors"], ErrorTexts);
                    LocaliseDictionary((Hashtable)_languageHash["ProgPanel"], ProgPanelTexts);
                    LocaliseDictionary((Hashtable)_languageHash["QuestionFlow"], QuestionFlowTexts);
                    LocaliseDictionary((Hashtable)_languageHash["Subscription"], SubscriptionTexts);
                }
                else 
                {
                    UnityEngine.Debug.LogWarning("Syranex Language: Failed to decode language hashtable!");
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("Syranex Language: Failed to load language file!");
            }
        }
    }

    //* Checks if a UI text is localised
    public static bool IsUITextLocalised(Hashtable languageHash, TextMeshProUGUI txt)
    {
        try
        {
            if (languageHash.ContainsKey(txt.text))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch(Exception ex)
        {
            Syranex.Core.SyranexError.ThrowSyranexError("IsUITextLocalised: Failed to localise Text element!", ex.Message, new StackTrace(), true);
            UnityEngine.Debug.LogWarning("IsUITextLocalised: Failed to localise Text element! Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            return false;
        }
    }

    //* Localises Unity UI Text elements
    void LocaliseTextUI(TextMeshProUGUI txt)
    {
        try
        {
            if (_languageHash.ContainsKey(txt.text))
            {
                txt.text = _languageHash[txt.text].ToString();
            }
            else
            {
                Syranex.Core.SyranexError.ThrowSyranexError("Syranex Language: Failed to localise Text element!", txt.text, new StackTrace(), true);
                UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise Text element: " + txt.text);
            }
        }
        catch(Exception ex)
        {
            Syranex.Core.SyranexError.ThrowSyranexError("Syranex Language: Failed to localise Text element!", ex.Message, new StackTrace(), true);
            UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise Text element! Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
        }
    }

    //* Localises all the texts in a Unity UI panels with TMP_Text elements and LocalisePanelTypes
    public void LocaliseUIPanel(TextMeshProUGUI[] panelTexts, LocalisePanelTypes panelType, Hashtable localiseHash = null)
    {
        if (!ShouldLocaliseLanguage)
            return;

        // A caller can pass another decoded table of the same shape; null falls back to the table
        // loaded in Setup.
        if (localiseHash == null)
        {
            localiseHash = _languageHash;
        }
        
        try
        {
            // If the section is missing, the as cast yields null and the first element throws; any
            // exception ends the loop, leaving that element and every later one untranslated, and
            // the catch logs once.
            foreach(TextMeshProUGUI txt in panelTexts)
            {
                if ((localiseHash[GetStringFromPanelType(panelType)] as Hashtable).ContainsKey(txt.text))
                {
                    txt.text = (localiseHash[GetStringFromPanelType(panelType)] as Hashtable)[txt.text].ToString(); 
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise element: " + txt.text + " -- "+panelType.ToString());
                }
            }
        }
        catch(Exception ex)
        {
            UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise langugage! " + panelType.ToString() +" Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
        }
    }

    //* Localises all the texts in a Unity UI panels with Unity UI Text elements and LocalisePanelTypes
    public void LocaliseUIPanelUnityUi(Text[] panelTexts, LocalisePanelTypes panelType, Hashtable localiseHash = null)
    {
        if (!ShouldLocaliseLanguage)
            return;

        if (localiseHash == null)
        {
            localiseHash = _languageHash;
        }
        
        try
        {
            foreach(Text txt in panelTexts)
            {
                if ((localiseHash[GetStringFromPanelType(panelType)] as Hashtable).ContainsKey(txt.text))
                {
                    txt.text = (localiseHash[GetStringFromPanelType(panelType)] as Hashtable)[txt.text].ToString(); 
                    
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise element: " + txt.text + " -- "+panelType.ToString());
                }
            }
        }
        catch(Exception ex)
        {
            UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise langugage! " + panelType.ToString() +" Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
        }
    }

    //* Localises all the texts in a Unity UI panels with TMP_Text elements and LocalisePanelTypes
    public void LocaliseUIPanelWithDictionary(Dictionary<string, TextMeshProUGUI> panelTexts, LocalisePanelTypes panelType, Hashtable localiseHash = null)
    {
        if (!ShouldLocaliseLanguage)
            return;

        if (localiseHash == null)
        {
            localiseHash = _languageHash;
        }
        
        try
        {
            foreach(KeyValuePair<string, TextMeshProUGUI> txt in panelTexts)
            {
                if ((localiseHash[GetStringFromPanelType(panelType)] as Hashtable).ContainsKey(txt.Key))
                {
                    txt.Value.text = (localiseHash[GetStringFromPanelType(panelType)] as Hashtable)[txt.Key].ToString(); 
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise element with key: " + txt.Key + " -- "+panelType.ToString());
                }
            }
        }
        catch(Exception ex)
        {
            UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise langugage! " + panelType.ToString() +" Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
        }
    }

    //* Localises all the texts in a Unity UI panels with Unity UI Text elements and LocalisePanelTypes
    public void LocaliseUIPanelWithDictionaryUnityUI(Dictionary<string, Text> panelTexts, LocalisePanelTypes panelType, Hashtable localiseHash = null)
    {
        if (!ShouldLocaliseLanguage)
            return;

        if (localiseHash == null)
        {
            localiseHash = _languageHash;
        }
        
        try
        {
            foreach(KeyValuePair<string, Text> txt in panelTexts)
            {
                if ((localiseHash[GetStringFromPanelType(panelType)] as Hashtable).ContainsKey(txt.Key))
                {
                    txt.Value.text = (localiseHash[GetStringFromPanelType(panelType)] as Hashtable)[txt.Key].ToString(); 
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise element with key: " + txt.Key + " -- "+panelType.ToString());
                }
            }
        }
        catch(Exception ex)
        {
            UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise langugage! " + panelType.ToString() +" Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
        }
    }

    //* Gets LocalisePanleType enumerator as a string
    string GetStringFromPanelType(LocalisePanelTypes panelType)
    {
        return panelType.ToString();
    }

    //* Used for localising dictionaries of texts
    void LocaliseDictionary(Hashtable languageHash, Dictionary<string, string> dict)
    {
        try
        {
            // The keys are copied first because assigning dict[key] while enumerating dict.Keys
            // would invalidate the enumerator and throw InvalidOperationException.
            List<string> keys = new List<string>(dict.Keys);

            foreach (var key in keys)
            {
                // A null languageHash, from a section the file lacks, throws here on the first
                // key; the catch reports it once and the whole dictionary keeps its defaults.
                if (languageHash.ContainsKey(key))
                {
                    dict[key] = languageHash[key].ToString();
                }
                else
                {
                    Syranex.Core.SyranexError.ThrowSyranexError("Syranex Language: Failed to localise dictionary element!", key, new StackTrace(), true);
                    UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise dictionary element: " + key);
                }
            }
        }
        catch(Exception ex)
        {
            Syranex.Core.SyranexError.ThrowSyranexError("Syranex Language: Failed to localise dictionary element!", ex.Message, new StackTrace(), true);
            UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise dictionary element! Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
        }
    }

    //* Used for localising List of Question entities in the question flow manager
    void LocaliseVisualHintElement(Hashtable languageHash, List<SyranexSettings.QuestionEntity> QuestionEntities, List<SyranexSettings.QuestionEntity> LocalisedQuestionEntities)
    {
        try
        {
            // If an exception occurs partway through, the entities added before it stay in the
            // output list.
            foreach (var entity in QuestionEntities)
            {
                SyranexSettings.QuestionEntity questionEntity = new SyranexSettings.QuestionEntity(entity.Name, entity.ImagePath);
                LocalisedQuestionEntities.Add(questionEntity);
            }
        }
        catch(Exception ex)
        {
            Syranex.Core.SyranexError.ThrowSyranexError("Syranex Language: Failed to localise Visual Hint element!", ex.Message, new StackTrace(), true);
            UnityEngine.Debug.LogWarning("Syranex Language: Failed to localise Visual Hint element! Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
        }

    }

    //* Used to copy localisation data from Syranex settings
    void CopyVisualHintElement(List<SyranexSettings.QuestionEntity> QuestionEntities, List<SyranexSettings.QuestionEntity> LocalisedQuestionEntities)
    {
        foreach (var entity in QuestionEntities)
        {
            SyranexSettings.QuestionEntity questionEntity = new SyranexSettings.QuestionEntity(entity.Name, entity.ImagePath);
            LocalisedQuestionEntities.Add(questionEntity);
        }
    }

    //* Gets the language as a string
    public string GetLanguage()
    {
        return Application.systemLanguage.ToString();
    }
}
