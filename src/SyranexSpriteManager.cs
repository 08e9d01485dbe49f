/*
 * Turns question template text into TextMeshPro rich text by replacing placeholder words with
 * sprite tags that name a sprite and the sprite asset holding it. FormatQuestionText works in a
 * fixed order. It handles counted PACKAGE placeholders first, then PICTURE placeholders with
 * random pictures per category, then fixed icon and money names, and last the X, Y, Z and W
 * variables themselves. Sprite assets and per-category sprite counts are loaded into static fields
 * once and kept for the process. Random picture choices are remembered in static dictionaries so
 * that a category number shows one picture within a question, and ResetForNextQuestion clears them
 * between questions. DownloadedSpritesheetAssetbundle puts downloaded textures into the sprite
 * assets of the same name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Syranex.Core.Entities.Questions;
using Syranex.Sdk.Interface;
using TMPro;

public static class SyranexSpriteManager
{
    /// <summary>
    /// Folder under Resources/Sprite Assets/ that is loaded, and also the prefix written into every
    /// tag's asset attribute, so tags read sprite="Syranex/asset".
    /// </summary>
    private const string SPRITE_ASSET_PATH = "Syranex/";

    //base sprites
    private const string EMPTY_SMALL_SPRITE = "BLANKsmall";
    private const string EMPTY_MEDIUM_SPRITE = "BLANKmedium";

    private const string CROSSOUT_SMALL_SPRITE = "CROSSOUTsmall";
    private const string CROSSOUT_MEDIUM_SPRITE = "CROSSOUTmedium";

    private const string THOUSAND_SPRITE = "THOUSAND";
    private const string HUNDRED_SPRITE = "HUNDRED";
    private const string TEN_SPRITE = "TEN";
    private const string ONE_SPRITE = "ONE";
    private const string DECIMAL_SPRITE = "DECIMAL";

    /// <summary>
    /// Asset name a tag uses when GetSpriteAssetName finds no asset holding the sprite, and before
    /// a PACKAGE or PICTURE placeholder resolves.
    /// </summary>
    private const string DEFAULT_SPRITE_ASSET = "EMPTYsmall";

    private const string AREA_SPRITE = "iconArea";
    private const string PERIMETER_SPRITE = "iconPerimeter";

    private const string ANIMAL_SPRITE = "iconAnimal";
    private const string TAP_SPRITE = "iconTap";
    private const string NUMBER_SPRITE = "iconNumber";
    private const string EAT_SPRITE = "iconEat";
    private const string MOST_SPRITE = "iconMost";
    private const string LEAST_SPRITE = "iconLeast";
    private const string TRUE_SPRITE = "TRUE";
    private const string FALSE_SPRITE = "FALSE";
    /// <summary>
    /// These two are drawn as sprites only for grade 2 and below; higher grades get a plain &lt; or
    /// &gt; instead.
    /// </summary>
    private const string CROC_LESS_SPRITE = "CROCless";
    private const string CROC_HIGHER_SPRITE = "CROChigher";

    private const string RIGHT_ANGLE_SPRITE = "iconRightAngle";
    private const string CORNER_SPRITE = "iconCorner";
    private const string PARALLEL_SPRITE = "iconParallel";
    private const string SYMMETRY_SPRITE = "iconSymmetry";
    private const string PATTERN_SPRITE = "iconPattern";
    private const string ALIKE_SPRITE = "iconAlike";
    private const string ROUNDING_SPRITE = "iconRounding";
    private const string NOT_EQUAL_SPRITE = "iconNotEqual";
    private const string SHAPE_SPRITE = "iconShape";
    private const string ACUTE_ANGLE_SPRITE = "iconAcuteAngle";
    private const string OBTUSE_ANGLE_SPRITE = "iconObtuseAngle";

    private const string ANALOG_CLOCK_SPRITE = "analogClock";
    private const string BIG_CLOCKHAND_SPRITE = "analogClockHandBig";
    private const string SMALL_CLOCKHAND_SPRITE = "analogClockHandSmall";

    private const string GRAPH_EMPTY = "graphBlank";
    private const string GRAPH_EMPTY_MID = "graphMid";
    private const string GRAPH_ONE = "graphOne";
    private const string GRAPH_TWO = "graphTwo";
    private const string GRAPH_THREE = "graphThree";

    /// <summary>
    /// Filled from Resources on first need and kept afterwards; FormatQuestionText and
    /// GetSpriteAssetName each load it if it is still null.
    /// </summary>
    private static TMP_SpriteAsset[] _spriteAssets = null;

    /// <summary>
    /// Null until the first FormatQuestionText call fills it; it maps each picture category prefix
    /// to the number of sprites, across all loaded assets, whose name starts with it.
    /// GetSpritePictureName reads it without a null check.
    /// </summary>
    private static Dictionary<string, int> _categoryCount = null;
    /// <summary>
    /// Unique picks are cleared on every call. Shared picks survive only when the same question
    /// repeats and its varVals has a sameCategories key, so that repeat shows the same pictures.
    /// When newQuestion is true, question is never read.
    /// </summary>
    public static void ResetForNextQuestion(bool newQuestion, Question question)
    {
        _usedSpritesUnique.Clear();

        if (newQuestion || !question.varVals.ContainsKey("sameCategories"))
        {
            _usedSprites.Clear();
            _usedCategories.Clear();
        }
    }

    /// <summary>
    /// categories is indexed by the single digit after PACKAGE or PICTURE. An entry may end with +
    /// (standard first sprite) or * (unique pick), and these marks are trimmed before lookup.
    /// </summary>
    public static string FormatQuestionText(string text, List<string> categories, Question question)
    {
        // The counts are built on the first call and kept for every later one.
        if (_categoryCount == null)
        {
            //load all sprite assets
            if (_spriteAssets == null)
            {
                _spriteAssets = Resources.LoadAll<TMP_SpriteAsset>("Sprite Assets/" + SPRITE_ASSET_PATH);
            }

            // Counting is by name prefix, so icecreamMedium counts icecreamMedium1 through
            // icecreamMediumN, while triangleMedium does not match triangleRightAngledMedium
            // names. The count becomes the top of the random range in GetSpritePictureName, which
            // forms names as prefix plus index.
            _categoryCount = new Dictionary<string, int>();

            string[] bigCategories = { "icecreamMedium", "triangleMedium", "squareMedium", "circleMedium","hexagonMedium","rectangleMedium",
                        "pentagonMedium","rhombusMedium","heptagonMedium","octagonMedium","ovalMedium","quadrilateralMedium","fruitMedium",
                        "cakeMedium","candyMedium","handLarge","diceLarge","bagLarge","basketOne","basketTwo","basketThree","lineSmall","heartMedium",
                        "triangleRightAngledMedium","triangleIsoscelesMedium","triangleAngularMedium","symmetryMedium","nonSymmetryMedium","circleOneMedium",
                        "circleTwoMedium","circleThreeMedium","circleFourMedium","circleFiveMedium","circleSixMedium","circleSevenMedium","circleEightMedium"};

            foreach (var category in bigCategories)
            {
                int amount = 0;
                foreach (var categoryAsset in _spriteAssets)
                {
                    amount += categoryAsset.spriteInfoList.FindAll(x => x.name.StartsWith(category)).Count;
                }

                // A name listed twice would add its count again rather than replace it.
                if (!_categoryCount.ContainsKey(category))
                {
                    _categoryCount.Add(category, amount);
                }
                else
                {
                    _categoryCount[category] += amount;
                }
            }
        }

        //handle packaged category sprites
        while (text.Contains("PACKAGE"))
        {
            // The form is count, PACKAGE, category digit, e.g. 12PACKAGE0 or XPACKAGE1. end is the
            // index of the digit just after the seven letters, so a character must follow PACKAGE.
            // Each pass removes one placeholder, so the loop ends when none is left.
            int placeholderIndex = text.IndexOf("PACKAGE");
            int end = placeholderIndex + 7;
            int startmid = placeholderIndex - 1;
            int startmidx = placeholderIndex - 2;
            int categoryNumber;

            string sprite = EMPTY_SMALL_SPRITE;
            string spriteAsset = DEFAULT_SPRITE_ASSET;
            int count = 0;
            bool twoDigits = false;
            // Without a category digit after it, the placeholder still becomes a BLANKsmall tag
            // from the default asset.
            if (int.TryParse(text[end].ToString(), out categoryNumber))
            {
                if (startmid >= 0)
                {
                    string value = "";
                    // The count first comes from a variable named by the single character before
                    // PACKAGE. When no such value parses as an integer, that character is read as
                    // a digit, and a digit before it makes a two-digit count. Example: 12PACKAGE0
                    // with categories[0] = basketOne gives count 12 and sprite basketOne12;
                    // XPACKAGE1 with X = 5 gives categories[1] plus 5.
                    if (question.varVals.ContainsKey(text[startmid].ToString()))
                    {
                        value = question.varVals[text[startmid].ToString()];
                    }
                    if (string.IsNullOrEmpty(value) || !int.TryParse(value, out count))
                    {
                        // If neither reading works, the failed TryParse leaves count at 0 and the
                        // sprite name ends in 0.
                        if (int.TryParse(text[startmid].ToString(), out count))
                        {
                            if (startmidx >= 0)
                            {
                                int startmidInt;
                                if (int.TryParse(text[startmidx].ToString(), out startmidInt))
                                {
                                    count = int.Parse(startmidInt.ToString() + count.ToString());
                                    twoDigits = true;
                                }
                            }
                        }
                    }

                    // A null list or a digit past its end only logs and keeps the blank sprite.
                    if (categories != null && categories.Count > categoryNumber)
                    {
                        sprite = GetSpritePackageName(categories[categoryNumber].TrimEnd(new char[] { '*', '+' }), count);
                        spriteAsset = GetSpriteAssetName(sprite);
                    }
                    else
                    {
                        Debug.LogError("category: " + (categories != null));
                    }
                }
            }

            // A count of two literal digits removes both characters before PACKAGE; a variable
            // letter or a single digit is one character.
            if (twoDigits)
            {
                text = text.Substring(0, placeholderIndex - 2) + "<sprite=\"" + SPRITE_ASSET_PATH + spriteAsset + "\" name=\"" + sprite + "\">" + text.Substring(end + 1);
            }
            else
            {
                // The character before PACKAGE is dropped in this case too, even when it was not a
                // count.
                text = text.Substring(0, placeholderIndex - 1) + "<sprite=\"" + SPRITE_ASSET_PATH + spriteAsset + "\" name=\"" + sprite + "\">" + text.Substring(end + 1);
            }
        }

        //handle picture category sprites
        while (text.Contains("PICTURE"))
        {
            // The form is an optional variable letter, PICTURE, category digit, e.g. XPICTURE0.
            // Unlike PACKAGE, a preceding character is removed only when it is X, Y, Z or W with a
            // value in varVals.
            int placeholderIndex = text.IndexOf("PICTURE");
            int end = placeholderIndex + 7;
            int start = placeholderIndex - 1;
            int categoryNumber;

            string sprite = EMPTY_SMALL_SPRITE;
            string spriteAsset = DEFAULT_SPRITE_ASSET;
            if (int.TryParse(text[end].ToString(), out categoryNumber))
            {
                if (categories != null && categories.Count > categoryNumber)
                {
                    string category = categories[categoryNumber].TrimEnd(new char[] { '*', '+' });
                    // + asks for the category's first sprite and * for a fresh random pick at each
                    // placeholder. Plain entries reuse one pick per category number within a
                    // question.
                    bool useStandard = categories[categoryNumber].EndsWith("+");
                    bool useUnique = categories[categoryNumber].EndsWith("*");

                    sprite = GetSpritePictureName(category, categoryNumber, useStandard, useUnique);
                    spriteAsset = GetSpriteAssetName(sprite);
                }
                else
                {
                    Debug.LogError("category: " + (categories != null));
                }
            }

            int count = 1;
            if (start >= 0)
            {
                // A value that is not an integer keeps count at 1, but the letter is still
                // consumed. Example: XPICTURE0 with X = 3 and categories[0] = fruitMedium yields
                // three identical tags for one random fruitMedium sprite. A value of 0 or less
                // removes the placeholder and adds no tag.
                if (text[start] == 'X' || text[start] == 'Y' || text[start] == 'Z' || text[start] == 'W')
                {
                    string key = text[start].ToString();
                    if (question.varVals.ContainsKey(key))
                    {
                        placeholderIndex--;
                        int val;
                        if (int.TryParse(question.varVals[key], out val))
                        {
                            count = val;
                        }
                    }
                }
            }

            // One name is chosen per placeholder, so all count copies show the same sprite.
            string s = "";
            for (int i = 0; i < count; i++)
            {
                s += "<sprite=\"" + SPRITE_ASSET_PATH + spriteAsset + "\" name=\"" + sprite + "\">";
            }
            // end + 1 skips the category digit, and placeholderIndex has already moved back over a
            // consumed letter.
            text = text.Substring(0, placeholderIndex) + s + text.Substring(end + 1);
        }

        //Format other image sprites (a blank name already inside a built tag stays as it is)
        text = Regex.Replace(text, "(?<!name=\")" + EMPTY_SMALL_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(EMPTY_SMALL_SPRITE) + "\" name=\"" + EMPTY_SMALL_SPRITE + "\">");
        text = text.Replace(EMPTY_MEDIUM_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(EMPTY_MEDIUM_SPRITE) + "\" name=\"" + EMPTY_MEDIUM_SPRITE + "\">");

        text = text.Replace(CROSSOUT_SMALL_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(CROSSOUT_SMALL_SPRITE) + "\" name=\"" + CROSSOUT_SMALL_SPRITE + "\">");
        text = text.Replace(CROSSOUT_MEDIUM_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(CROSSOUT_MEDIUM_SPRITE) + "\" name=\"" + CROSSOUT_MEDIUM_SPRITE + "\">");

        // Money names go through ReplaceString, so a letter before them, as in XmoneyTEN, repeats
        // the tag by that variable's value.
        text = ReplaceString(text, "moneyTHOUSAND", "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(THOUSAND_SPRITE) + "\" name=\"" + THOUSAND_SPRITE + "\">", question);
        text = ReplaceString(text, "moneyHUNDRED", "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(HUNDRED_SPRITE) + "\" name=\"" + HUNDRED_SPRITE + "\">", question);
        text = ReplaceString(text, "moneyTEN", "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(TEN_SPRITE) + "\" name=\"" + TEN_SPRITE + "\">", question);
        text = ReplaceString(text, "moneyONE", "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(ONE_SPRITE) + "\" name=\"" + ONE_SPRITE + "\">", question);
        text = ReplaceString(text, "moneyDECIMAL", "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(DECIMAL_SPRITE) + "\" name=\"" + DECIMAL_SPRITE + "\">", question);

        // Each icon keyword becomes a tag whose asset is found by scanning the loaded assets for
        // that exact sprite name.
        text = text.Replace(GRAPH_EMPTY, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(GRAPH_EMPTY) + "\" name=\"" + GRAPH_EMPTY + "\">");
        text = text.Replace(GRAPH_EMPTY_MID, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(GRAPH_EMPTY_MID) + "\" name=\"" + GRAPH_EMPTY_MID + "\">");
        text = text.Replace(GRAPH_ONE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(GRAPH_ONE) + "\" name=\"" + GRAPH_ONE + "\">");
        text = text.Replace(GRAPH_TWO, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(GRAPH_TWO) + "\" name=\"" + GRAPH_TWO + "\">");
        text = text.Replace(GRAPH_THREE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(GRAPH_THREE) + "\" name=\"" + GRAPH_THREE + "\">");

        text = text.Replace(AREA_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(AREA_SPRITE) + "\" name=\"" + AREA_SPRITE + "\">");
        text = text.Replace(PERIMETER_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(PERIMETER_SPRITE) + "\" name=\"" + PERIMETER_SPRITE + "\">");

        text = text.Replace(EAT_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(EAT_SPRITE) + "\" name=\"" + EAT_SPRITE + "\">");

        text = text.Replace(NUMBER_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(NUMBER_SPRITE) + "\" name=\"" + NUMBER_SPRITE + "\">");
        text = text.Replace(CORNER_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(CORNER_SPRITE) + "\" name=\"" + CORNER_SPRITE + "\">");
        text = text.Replace(PARALLEL_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(PARALLEL_SPRITE) + "\" name=\"" + PARALLEL_SPRITE + "\">");
        text = text.Replace(ALIKE_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(ALIKE_SPRITE) + "\" name=\"" + ALIKE_SPRITE + "\">");

        text = text.Replace(PATTERN_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(PATTERN_SPRITE) + "\" name=\"" + PATTERN_SPRITE + "\">");
        text = text.Replace(SYMMETRY_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(SYMMETRY_SPRITE) + "\" name=\"" + SYMMETRY_SPRITE + "\">");
        text = text.Replace(ANIMAL_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(ANIMAL_SPRITE) + "\" name=\"" + ANIMAL_SPRITE + "\">");
        text = text.Replace(SHAPE_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(SHAPE_SPRITE) + "\" name=\"" + SHAPE_SPRITE + "\">");
        
        text = text.Replace(RIGHT_ANGLE_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(RIGHT_ANGLE_SPRITE) + "\" name=\"" + RIGHT_ANGLE_SPRITE + "\">");
        text = text.Replace(ACUTE_ANGLE_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(ACUTE_ANGLE_SPRITE) + "\" name=\"" + ACUTE_ANGLE_SPRITE + "\">");
        text = text.Replace(OBTUSE_ANGLE_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(OBTUSE_ANGLE_SPRITE) + "\" name=\"" + OBTUSE_ANGLE_SPRITE + "\">");

        text = text.Replace(TAP_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(TAP_SPRITE) + "\" name=\"" + TAP_SPRITE + "\">");
        text = text.Replace(MOST_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(MOST_SPRITE) + "\" name=\"" + MOST_SPRITE + "\">");
        text = text.Replace(ROUNDING_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(ROUNDING_SPRITE) + "\" name=\"" + ROUNDING_SPRITE + "\">");
        text = text.Replace(LEAST_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(LEAST_SPRITE) + "\" name=\"" + LEAST_SPRITE + "\">");
        text = text.Replace(NOT_EQUAL_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(NOT_EQUAL_SPRITE) + "\" name=\"" + NOT_EQUAL_SPRITE + "\">");

        // The player's grade is read on every call and decides how the comparison keywords show.
        int grade = MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade();
        if (grade <= 2)
        {
            text = text.Replace(CROC_LESS_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(CROC_LESS_SPRITE) + "\" name=\"" + CROC_LESS_SPRITE + "\">");
            text = text.Replace(CROC_HIGHER_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(CROC_HIGHER_SPRITE) + "\" name=\"" + CROC_HIGHER_SPRITE + "\">");
        }
        else
        {
            text = text.Replace(CROC_LESS_SPRITE, "<");
            text = text.Replace(CROC_HIGHER_SPRITE,">");
        }
        // TRUE and FALSE are matched as bare case-sensitive substrings, so a capitalised word
        // containing them is also turned into a tag.
        text = text.Replace(TRUE_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(TRUE_SPRITE) + "\" name=\"" + TRUE_SPRITE + "\">");
        text = text.Replace(FALSE_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(FALSE_SPRITE) + "\" name=\"" + FALSE_SPRITE + "\">");

        // The clock's name begins its hands' names, so a hand is left for its own line below.
        text = Regex.Replace(text, ANALOG_CLOCK_SPRITE + "(?!Hand)", "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(ANALOG_CLOCK_SPRITE) + "\" name=\"" + ANALOG_CLOCK_SPRITE + "\">");
        text = text.Replace(BIG_CLOCKHAND_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(BIG_CLOCKHAND_SPRITE) + "\" name=\"" + BIG_CLOCKHAND_SPRITE + "\">");
        text = text.Replace(SMALL_CLOCKHAND_SPRITE, "<sprite=\"" + SPRITE_ASSET_PATH + GetSpriteAssetName(SMALL_CLOCKHAND_SPRITE) + "\" name=\"" + SMALL_CLOCKHAND_SPRITE + "\">");
        
        // Replaces every such capital letter outside the built tags (one followed by "> with no
        // angle bracket between is inside a tag), including ones in ordinary words.
        if (question.varVals.ContainsKey("X"))
        {
            // This runs after every placeholder pass because those passes read the letter before
            // PICTURE, PACKAGE and money names. Replacing it earlier would turn XPICTURE0 with X =
            // 3 into 3PICTURE0, giving one picture with the 3 left in the text.
            text = Regex.Replace(text, "X(?![^<>]*\">)", question.varVals["X"]);
        }
        if (question.varVals.ContainsKey("Y"))
        {
            text = Regex.Replace(text, "Y(?![^<>]*\">)", question.varVals["Y"]);
        }
        if (question.varVals.ContainsKey("Z"))
        {
            text = Regex.Replace(text, "Z(?![^<>]*\">)", question.varVals["Z"]);
        }
        if (question.varVals.ContainsKey("W"))
        {
            text = Regex.Replace(text, "W(?![^<>]*\">)", question.varVals["W"]);
        }

        return text;
    }

    /// <summary>
    /// Replaces each occurrence of oldvalue with newvalue repeated count times. count comes from an
    /// X, Y, Z or W just before it that has a value in varVals, and that letter is removed too.
    /// Example: YmoneyTEN with Y = 4 gives four copies of newvalue. newvalue must not contain
    /// oldvalue, or the loop never ends.
    /// </summary>
    private static string ReplaceString(string text, string oldvalue, string newvalue, Question question)
    {
        while (text.Contains(oldvalue))
        {
            int oldValueIndex = text.IndexOf(oldvalue);
            int end = oldValueIndex + oldvalue.Length;
            int start = oldValueIndex - 1;

            // A letter with no value in varVals stays in the text, and count stays 1.
            int count = 1;

            if (start >= 0)
            {
                if (text[start] == 'X' || text[start] == 'Y' || text[start] == 'Z' || text[start] == 'W')
                {
                    string key = text[start].ToString();
                    if (question.varVals.ContainsKey(key))
                    {
                        oldValueIndex--;
                        int val;
                        if (int.TryParse(question.varVals[key], out val))
                        {
                            count = val;
                        }
                    }
                }
            }

            string s = "";
            for (int i = 0; i < count; i++)
            {
                s += newvalue;
            }

            text = text.Substring(0, oldValueIndex) + s + text.Substring(end);
        }

        return text;
    }

    /// <summary>
    /// Returns the name of the first loaded asset, in load order, whose sprite list has this exact
    /// name. If none has it, the default asset name is returned. It loads the assets itself, so it
    /// also works before FormatQuestionText has run.
    /// </summary>
    private static string GetSpriteAssetName(string spriteName)
    {
        if (_spriteAssets == null)
        {
            _spriteAssets = Resources.LoadAll<TMP_SpriteAsset>("Sprite Assets/" + SPRITE_ASSET_PATH);
        }

        foreach (var spriteAsset in _spriteAssets)
        {
            if (spriteAsset.spriteInfoList.Find(x => x.name.Equals(spriteName)) != null)
            {
                return spriteAsset.name;
            }
        }

        return DEFAULT_SPRITE_ASSET;
    }

    /// <summary>
    /// Indices taken by * picks, keyed by category plus category number (e.g. fruitMedium0), and
    /// cleared on every reset.
    /// </summary>
    private static Dictionary<string, List<int>> _usedSpritesUnique = new Dictionary<string, List<int>>();
    /// <summary>
    /// Sprite chosen for each plain category-plus-number key, so placeholders with the same number
    /// in one question show the same picture.
    /// </summary>
    private static Dictionary<string, string> _usedSprites = new Dictionary<string, string>();
    /// <summary>
    /// Indices taken by plain picks per category, so that different category numbers of one
    /// category get different pictures until all are used.
    /// </summary>
    private static Dictionary<string, List<int>> _usedCategories = new Dictionary<string, List<int>>();

    /// <summary>
    /// Returns category plus a random index from startValue up to the category's count. A category
    /// missing from the counts gets BLANKsmall.
    /// </summary>
    private static string GetSpritePictureName(string category, int categoryNumber, bool useStandard, bool useUnique)
    {
        if (useStandard) //use standard category name e.g icecreamMedium1
        {
            return category + "1";
        }

        string spriteName = EMPTY_SMALL_SPRITE;
        if (_categoryCount.ContainsKey(category))
        {
            string key = category + categoryNumber;
            int randomIndex = -1;
            int startValue = 1;
            if (useUnique)
            {
                startValue = 2; //skip first picture to not reuse same
            }
            // This caps the draws at 25, so the loop ends even when the choices cannot be kept
            // distinct.
            int sanityCheck = 25;
            
            //used already generated random sprite for this category number in the question
            if (!useUnique && _usedSprites.ContainsKey(key))
            {
                return _usedSprites[key];
            }

            // The loop re-rolls only while the drawn index is already taken and not every choice
            // is taken yet. Random.Range excludes its upper bound, so +1 makes the count itself
            // reachable. Example: fruitMedium has 5 sprites, and plain picks are made for
            // fruitMedium0 then fruitMedium1. The first draws from 1 to 5, say 3, and the second
            // re-rolls any 3. Once the list holds 5 entries, any draw is accepted.
            while (randomIndex < 0
                   || (useUnique && _usedSpritesUnique.ContainsKey(key) && _usedSpritesUnique[key].Count < _categoryCount[category] + 1 - startValue && _usedSpritesUnique[key].Contains(randomIndex) && sanityCheck > 0)
                   || (!useUnique && _usedCategories.ContainsKey(category) && (_usedCategories[category].Count < _categoryCount[category] + 1 - startValue && _usedCategories[category].Contains(randomIndex) && sanityCheck > 0)))
            {
                randomIndex = UnityEngine.Random.Range(startValue, _categoryCount[category]+1);
                sanityCheck--;
            }

            spriteName = category + randomIndex;
            
            //save used categories for later else too many combinations are generated
            if (!useUnique)
            {

                // This is reached only when the key is absent, since a present key returned early
                // above, so Add meets no duplicate.
                _usedSprites.Add(key, spriteName);

                if (!_usedCategories.ContainsKey(category))
                {
                    _usedCategories.Add(category, new List<int>());
                }
                _usedCategories[category].Add(randomIndex);
            }
            else
            {
                // Unique picks are not stored in _usedSprites, so each * placeholder draws anew
                // while avoiding indices already used for the same key.
                if (!_usedSpritesUnique.ContainsKey(key))
                {
                    _usedSpritesUnique.Add(key, new List<int>());
                }
                _usedSpritesUnique[key].Add(randomIndex);
            }
        }

        return spriteName;
    }

    private static string GetSpritePackageName(string category, int count)
    {
        // The count is appended directly: basketOne with 3 gives basketOne3.
        return category + count;
    }

    /// <summary>
    /// For each texture in the request, this loads the sprite asset under Resources with the same
    /// name and points its sprite sheet and material at that texture. Items that are not textures,
    /// or have no matching asset, are only logged.
    /// </summary>
    public static void DownloadedSpritesheetAssetbundle(AssetBundleRequest request)
    {
        foreach (UnityEngine.Object item in request.allAssets)
        {
            Debug.Log("Sprite image downloaded: " + item.name);
            Texture image = item as Texture;
            if (image != null)
            {
                TMP_SpriteAsset asset = Resources.Load<TMP_SpriteAsset>("Sprite Assets/" + SPRITE_ASSET_PATH + item.name);
                if (asset != null)
                {
                    // The assignment yields the texture just set as the sprite sheet. The material
                    // then gets the TextMeshPro sprite shader and that texture as its main
                    // texture.
                    Texture textureFromFile = asset.spriteSheet = image;
                    asset.material.shader = Shader.Find("TextMeshPro/Sprite");
                    asset.material.SetTexture(ShaderUtilities.ID_MainTex, textureFromFile);
                }
            }
        }
    }
}
