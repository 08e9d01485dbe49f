/*
 * Evaluates small expression trees stored in Hashtables against a question's variables, and
 * rewrites question text. GetFloatFromHashtable reads operator keys from a node and returns a
 * float. Its operands are floats, variable names looked up through GetVarValue, or nested
 * Hashtables evaluated recursively; GetFloatValue does this same three-way operand dispatch for
 * the later operators. GetVarValue and GetStringVarValue read the question's string-valued
 * variable dictionary; GetVarValue parses to float and hands unknown names to
 * SyranexVisualHintHelper. ParseQuestionText fills bracketed placeholders with variable values,
 * localised text and entity names, then upper-cases the first character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syranex.Core.Entities.Questions;
using UnityEngine;
using UnityEngine.UI;

public static class SyranexParser {

    /// <summary>
    /// Keys are tested in a fixed order. "cellheight" and "val" return at once. "+", "-", "*" and
    /// "/" all work on one running value, so a node holding several of them chains them. The
    /// function keys from "ABS" onward return on their first match. A node with none of the known
    /// keys returns 0. Entries must be ArrayLists, and operands must be boxed floats, strings or
    /// Hashtables; any other type, a boxed int included, fails the Hashtable cast.
    /// </summary>
    public static float GetFloatFromHashtable(Hashtable hash, Question question, int index)
    {
        float val = 0f;

        if (hash.Contains("cellheight"))
        {
            // The value names a scene object, and the cell height of its GridLayoutGroup is
            // returned; GameObject.Find returns null when no active object has that name.
            var obj = GameObject.Find((string)hash["cellheight"]);
            var ly = obj.GetComponent<GridLayoutGroup>();
            return ly.cellSize.y;
        }

        if(hash.Contains("val"))
        {
            var checkVal = (string)hash["val"];
            // The literal "index" returns the caller's index argument.
            if(checkVal.Equals("index")) { return index; }
            // For questions whose VHName contains "multiplication" or "division" in any letter
            // case, a "val" name containing "xwidth" is raised by one when its value's text
            // contains the digit 9. For example, 9 gives 10 and 19 gives 20.
            if(question.VHName.ToLower().Contains("multiplication") || question.VHName.ToLower().Contains("division"))
            {
                if(checkVal.Contains("xwidth"))
                {
                    var checkVarValue = GetVarValue(question.varVals, checkVal);
                    if(checkVarValue.ToString().Contains("9")) { return GetVarValue(question.varVals, checkVal)+1; }
                }
            }

            return GetVarValue(question.varVals, checkVal);
        }

        // Example: {"+": [2, "a"]} with a = "3" gives 5. The sum starts from val, which is still 0
        // at this point.
        if (hash.Contains("+"))
        {
            foreach (System.Object obj in (ArrayList)hash["+"])
            {
                if (obj.GetType() == typeof(float))
                {
                    val += (float)obj;
                }
                else if (obj.GetType() == typeof(string))
                {
                    val += GetVarValue(question.varVals, (string)obj);
                }
                else
                {
                    val += GetFloatFromHashtable((Hashtable)obj, question, index);
                }
            }
        }

        if (hash.Contains("-"))
        {
            ArrayList arr = (ArrayList)hash["-"];
            // The first operand replaces val rather than being subtracted from it, so {"-": [10,
            // 4, 1]} gives 10 - 4 - 1 = 5 and discards any sum built by "+".
            bool first = false;

            foreach (System.Object obj in arr)
            {
                if (obj.GetType() == typeof(float))
                {
                    if (first) { val -= (float)obj; } else { val = (float)obj; first = true; }
                }
                else if (obj.GetType() == typeof(string))
                {
                    if (first) { val -= GetVarValue(question.varVals, (string)obj); } else { val = GetVarValue(question.varVals, (string)obj); first = true; }
                }
                else
                {
                    if (first) { val -= GetFloatFromHashtable((Hashtable)obj, question, index); } else { val = GetFloatFromHashtable((Hashtable)obj, question, index); first = true; }
                }
            }
        }

        if (hash.Contains("*"))
        {
            ArrayList arr = (ArrayList)hash["*"];
            // As with "-", the first operand seeds the product: {"*": [2, "a"]} with a = 3 gives
            // 6.
            bool first = false;

            foreach (System.Object obj in arr)
            {
                if (obj.GetType() == typeof(float))
                {
                    if (first) { val *= (float)obj; } else { val = (float)obj; first = true; }
                }
                else if (obj.GetType() == typeof(string))
                {
                    if (first) { val *= GetVarValue(question.varVals, (string)obj); } else { val = GetVarValue(question.varVals, (string)obj); first = true; }
                }
                else
                {
                    if (first) { val *= GetFloatFromHashtable((Hashtable)obj, question, index); } else { val = GetFloatFromHashtable((Hashtable)obj, question, index); first = true; }
                }
            }
        }

        if (hash.Contains("/"))
        {
            ArrayList arr = (ArrayList)hash["/"];
            // This is float division: {"/": [7, 2]} gives 3.5, and a zero divisor gives infinity
            // or NaN instead of throwing.
            bool first = false;

            foreach (System.Object obj in arr)
            {
                if (obj.GetType() == typeof(float))
                {
                    if (first) { val /= (float)obj; } else { val = (float)obj; first = true; }
                }
                else if (obj.GetType() == typeof(string))
                {
                    if (first) { val /= GetVarValue(question.varVals, (string)obj); } else { val = GetVarValue(question.varVals, (string)obj); first = true; }
                }
                else
                {
                    if (first) { val /= GetFloatFromHashtable((Hashtable)obj, question, index); } else { val = GetFloatFromHashtable((Hashtable)obj, question, index); first = true; }
                }
            }
        }
        // Each single-argument function uses only the first list element and returns at once; an
        // empty list falls through to the next key.
        if (hash.Contains("ABS"))
        {
            foreach (System.Object obj in (ArrayList)hash["ABS"])
            {
                if (obj.GetType() == typeof(float))
                {
                    return Mathf.Abs((float)obj);
                }
                else if (obj.GetType() == typeof(string))
                {
                    return Mathf.Abs(GetVarValue(question.varVals, (string)obj));
                }
                else
                {
                    return Mathf.Abs(GetFloatFromHashtable((Hashtable)obj, question, index));
                }
            }
        }
        if (hash.Contains("SQR"))
        {
            foreach (System.Object obj in (ArrayList)hash["SQR"])
            {
                if (obj.GetType() == typeof(float))
                {
                    return Mathf.Sqrt((float)obj);
                }
                else if (obj.GetType() == typeof(string))
                {
                    return Mathf.Sqrt(GetVarValue(question.varVals, (string)obj));
                }
                else
                {
                    return Mathf.Sqrt(GetFloatFromHashtable((Hashtable)obj, question, index));
                }
            }
        }
        // Mathf.Cos and Mathf.Sin take radians.
        if (hash.Contains("COS"))
        {
            foreach (System.Object obj in (ArrayList)hash["COS"])
            {
                if (obj.GetType() == typeof(float))
                {
                    return Mathf.Cos((float)obj);
                }
                else if (obj.GetType() == typeof(string))
                {
                    return Mathf.Cos(GetVarValue(question.varVals, (string)obj));
                }
                else
                {
                    return Mathf.Cos(GetFloatFromHashtable((Hashtable)obj, question, index));
                }
            }
        }
        if (hash.Contains("SIN"))
        {
            foreach (System.Object obj in (ArrayList)hash["SIN"])
            {
                if (obj.GetType() == typeof(float))
                {
                    return Mathf.Sin((float)obj);
                }
                else if (obj.GetType() == typeof(string))
                {
                    return Mathf.Sin(GetVarValue(question.varVals, (string)obj));
                }
                else
                {
                    return Mathf.Sin(GetFloatFromHashtable((Hashtable)obj, question, index));
                }
            }
        }
        if (hash.Contains("MAX"))
        {
            ArrayList vals = (ArrayList)hash["MAX"];
            // Starts below every operand, so a list of only negative numbers gives the largest of
            // them. An empty list gives 0.
            float max = vals.Count > 0 ? float.MinValue : 0;
            for (int i = 0; i < vals.Count; i++)
            {
                max = Mathf.Max(max, GetFloatValue(vals[i], question, index));
            }
            return max;
        }
        if (hash.Contains("MIN"))
        {
            ArrayList vals = (ArrayList)hash["MIN"];
            float min = float.MaxValue;
            for (int i = 0; i < vals.Count; i++)
            {
                min = Mathf.Min(min, GetFloatValue(vals[i], question, index));
            }
            return min;
        }
        if (hash.Contains("%"))
        {
            ArrayList vals = (ArrayList)hash["%"];
            // The list needs at least two elements. The float remainder takes the sign of the
            // dividend, so -7 % 3 gives -1.
            return (GetFloatValue(vals[0], question, index) % GetFloatValue(vals[1], question, index));
        }
        if (hash.Contains(">"))
        {
            // The ">" entry is a list whose first Hashtable holds "values", an optional "type",
            // and the "true" and "false" results. Those results are operands themselves, and only
            // the branch taken is evaluated.
            Hashtable h = (Hashtable)((ArrayList)hash[">"])[0];
            string type = "";
            ArrayList vals = (ArrayList)h["values"];
            if (h.Contains("type"))
            {
                type = h["type"].ToString();

                // With "||", vals[0] is compared with each later value, and "true" is returned on
                // the first value it exceeds. For example, values [5, 7, 3] give "true" because 5
                // > 3.
                if (type == "||")
                {

                    for (int i = 1; i < vals.Count; i++)
                    {
                        if (GetFloatValue(vals[0], question, index) > GetFloatValue(vals[i], question, index)) return GetFloatValue(h["true"], question, index);
                    }
                    return GetFloatValue(h["false"], question, index);
                }
                else if (type == "&&")
                {
                    // With "&&", vals[0] must exceed every later value. A single-value list leaves
                    // res false, so it returns nothing here; so does a "type" other than these
                    // two, and evaluation carries on to the later keys.
                    bool res = false;
                    for (int i = 1; i < vals.Count; i++)
                    {
                        if (GetFloatValue(vals[0], question, index) > GetFloatValue(vals[i], question, index))
                        {
                            res = true;
                        }
                        else
                        {
                            res = false;
                            return GetFloatValue(h["false"], question, index);
                        }
                    }
                    if (res) return GetFloatValue(h["true"], question, index);
                }
            }
            else
            {
                // Without "type", only vals[0] and vals[1] are compared.
                if (GetFloatValue(vals[0], question, index) > GetFloatValue(vals[1], question, index)) return GetFloatValue(h["true"], question, index);
                else return GetFloatValue(h["false"], question, index);
            }
        }
        // Same layout as ">", but the test is exact float equality, so values that differ only by
        // rounding count as unequal.
        if (hash.Contains("="))
        {
            Hashtable h = (Hashtable)((ArrayList)hash["="])[0];
            string type = "";
            ArrayList vals = (ArrayList)h["values"];
            if (h.Contains("type"))
            {
                type = h["type"].ToString();

                if (type == "||")
                {

                    for (int i = 1; i < vals.Count; i++)
                    {
                        if (GetFloatValue(vals[0], question, index) == GetFloatValue(vals[i], question, index)) return GetFloatValue(h["true"], question, index);
                    }
                    return GetFloatValue(h["false"], question, index);
                }
                else if (type == "&&")
                {
                    bool res = false;
                    for (int i = 1; i < vals.Count; i++)
                    {
                        if (GetFloatValue(vals[0], question, index) == GetFloatValue(vals[i], question, index))
                        {
                            res = true;
                        }
                        else
                        {
                            res = false;
                            return GetFloatValue(h["false"], question, index);
                        }
                    }
                    if (res) return GetFloatValue(h["true"], question, index);
                }
            }
            else
            {
                if (GetFloatValue(vals[0], question, index) == GetFloatValue(vals[1], question, index)) return GetFloatValue(h["true"], question, index);
                else return GetFloatValue(h["false"], question, index);
            }
        }
        // Mathf.Round returns the even neighbour for halves, so 2.5 gives 2 and 3.5 gives 4.
        if (hash.Contains("ROUND"))
        {
            foreach (System.Object obj in (ArrayList)hash["ROUND"])
            {
                if (obj.GetType() == typeof(float))
                {
                    return Mathf.Round((float)obj);
                }
                else if (obj.GetType() == typeof(string))
                {
                    return Mathf.Round(GetVarValue(question.varVals, (string)obj));
                }
                else
                {
                    return Mathf.Round(GetFloatFromHashtable((Hashtable)obj, question, index));
                }
            }
        }

        // Reached by nodes that use only the arithmetic keys, or whose function keys all fell
        // through; the result is 0 when nothing set val.
        return val;
    }

    /// <summary>
    /// Operand dispatch shared by MAX, MIN, "%", "&gt;" and "=". A boxed float is returned as it
    /// is, a string is read as a variable name, and anything else must be a Hashtable node.
    /// </summary>
    internal static float GetFloatValue(System.Object obj, Question question, int index)
    {
        if (obj.GetType() == typeof(float))
        {
            return (float)obj;
        }
        else if (obj.GetType() == typeof(string))
        {
            return GetVarValue(question.varVals, (string)obj);
        }
        return GetFloatFromHashtable((Hashtable)obj, question, index);
    }

    /// <summary>
    /// Only existing keys are updated; an unknown name is ignored. The value is stored as text
    /// using the current culture's formatting, which float.Parse in GetVarValue reads back under
    /// the same culture.
    /// </summary>
    public static void SetVarValue(Dictionary<string, string> vars, string input, float newVal)
    {
        if (vars.ContainsKey(input))
        {
            vars[input] = newVal.ToString();
        }
    }

    /// <summary>
    /// Known names are parsed as float with the current culture, which throws FormatException for
    /// text that is not a number. Unknown names are passed to
    /// SyranexVisualHintHelper.GetValueWithKeyword.
    /// </summary>
    public static float GetVarValue(Dictionary<string, string> vars, string input)
    {
        if (vars.ContainsKey(input))
        {
            return float.Parse(vars[input]);
        }
        else
        {
            return SyranexVisualHintHelper.GetValueWithKeyword(input);
        }
    }

    /// <summary>
    /// String counterpart of GetVarValue, without the keyword fallback.
    /// </summary>
    public static string GetStringVarValue(Dictionary<string, string> vars, string input)
    {
        if (vars.ContainsKey(input))
        {
            return vars[input];
        }
        return "";
    }

    public static string GetStringFromHashtable(Hashtable hash, Question question, int index)
    {
        string val = "";

        if (hash.Contains("val"))
        {
            var checkVal = (string)hash["val"];
            // Only names containing a non-digit character are looked up; all-digit values, or a
            // node without "val", return val as it was initialised.
            if(!checkVal.All(char.IsDigit))
            {
                return GetStringVarValue(question.varVals, checkVal);
            }
        }

        return val;
    }

    /// <summary>
    /// Substitution runs in stages over the whole text, all inside one try, so an exception in any
    /// stage is logged and the text keeps the substitutions made before it.
    /// </summary>
    public static string ParseQuestionText(MonoBehaviour caller, string text, Question question, SyranexSettings settings, List<SyranexSettings.QuestionEntity> questionEntityCharacters, List<SyranexSettings.QuestionEntity> questionEntityCharactersHeight, List<SyranexSettings.QuestionEntity> questionEntityPowerUps, List<SyranexSettings.QuestionEntity> questionEntityObstacles, List<SyranexSettings.QuestionEntity> questionEntityObstaclesHeight, List<SyranexSettings.QuestionEntity> questionEntityLocation)
    {
        try
        {
            if (question.varVals != null)
            {
                foreach (KeyValuePair<string, string> pair in question.varVals)
                {
                    // Each "(key)" placeholder is replaced by the variable's text; String.Replace
                    // swaps every occurrence in one call.
                    while (text.Contains("(" + pair.Key + ")"))
                    {
                        text = text.Replace("(" + pair.Key + ")", pair.Value);
                        // For questions tagged "picture" and the variables T or S, when the system
                        // language name does not contain "English", the text is passed through
                        // ChangeGeometryQuestionText again. Every occurrence of the substituted
                        // value anywhere in the text is replaced with the result.
                        if (question.tag.Contains("picture"))
                        {
                            if (pair.Key.Equals("T") || pair.Key.Equals("S"))
                            {
                                SyranexLocalisation localisationManager = (SyranexLocalisation) UnityEngine.Object.FindObjectOfType(typeof(SyranexLocalisation));
                                if (localisationManager != null)
                                {
                                    SystemLanguage currentLanguage = Application.systemLanguage;
                                    if (!currentLanguage.ToString().Contains("English"))
                                    {
                                        string answer = localisationManager.ChangeGeometryQuestionText(pair.Value);
                                        text = text.Replace(pair.Value, answer);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // When the player's subtopic uses the WordProblem style and the whole text is one of
            // the question's options, a non-English system language gets the text passed through
            // ChangeGeometryQuestionText. This happens only when the text parses as neither int
            // nor float, so numeric answers stay as they are.
            if (Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerSubtopic().questionStyle == Syranex.Core.QuestionStyle.QuestionStyleType.WordProblem)
            {
                if (question.options.Contains(text))
                {
                    SystemLanguage currentLanguage = Application.systemLanguage;
                    if (!currentLanguage.ToString().Contains("English"))
                    {
                        int intAnswer = 0;
                        int intAnswer2 = 0;
                        float floatAnswer = 0f;
                        float floatAnswer2 = 0f;
                        if (!int.TryParse(text, out intAnswer2) && !int.TryParse(text, out intAnswer) && !float.TryParse(text, out floatAnswer) && !float.TryParse(text, out floatAnswer2))
                        {
                            SyranexLocalisation localisationManager = (SyranexLocalisation) UnityEngine.Object.FindObjectOfType(typeof(SyranexLocalisation));
                            if (localisationManager != null)
                            {
                                text = localisationManager.ChangeGeometryQuestionText(text);
                            }
                        }
                    }
                }
            }

            // Each entity placeholder takes the Name of the list entry at its number minus one;
            // for example, "(Character2)" uses entry 1. A list shorter than the highest
            // placeholder number used throws ArgumentOutOfRangeException, which the catch below
            // logs.
            if (questionEntityCharacters != null && questionEntityCharacters.Count > 0)
            {
                while (text.Contains("(Character1)"))
                {
                    text = text.Replace("(Character1)", questionEntityCharacters[0].Name);
                }
                while (text.Contains("(Character2)"))
                {
                    text = text.Replace("(Character2)", questionEntityCharacters[1].Name);
                }
                while (text.Contains("(Character3)"))
                {
                    text = text.Replace("(Character3)", questionEntityCharacters[2].Name);
                }
                while (text.Contains("(Character4)"))
                {
                    text = text.Replace("(Character4)", questionEntityCharacters[3].Name);
                }
            }

            // When questionEntityCharacters has entries, it has already replaced the character
            // placeholders, so this list acts only on placeholders left over, as when that list is
            // null or empty. The obstacle height list below follows the same rule.
            if (questionEntityCharactersHeight != null && questionEntityCharactersHeight.Count > 0)
            {
                while (text.Contains("(Character1)"))
                {
                    text = text.Replace("(Character1)", questionEntityCharactersHeight[0].Name);
                }
                while (text.Contains("(Character2)"))
                {
                    text = text.Replace("(Character2)", questionEntityCharactersHeight[1].Name);
                }
                while (text.Contains("(Character3)"))
                {
                    text = text.Replace("(Character3)", questionEntityCharactersHeight[2].Name);
                }
                while (text.Contains("(Character4)"))
                {
                    text = text.Replace("(Character4)", questionEntityCharactersHeight[3].Name);
                }
            }

            if (questionEntityPowerUps != null && questionEntityPowerUps.Count > 0)
            {
                while (text.Contains("(Powerup1)"))
                {
                    text = text.Replace("(Powerup1)", questionEntityPowerUps[0].Name);
                }
                while (text.Contains("(Powerup2)"))
                {
                    text = text.Replace("(Powerup2)", questionEntityPowerUps[1].Name);
                }
                while (text.Contains("(Powerup3)"))
                {
                    text = text.Replace("(Powerup3)", questionEntityPowerUps[2].Name);
                }
                while (text.Contains("(Powerup4)"))
                {
                    text = text.Replace("(Powerup4)", questionEntityPowerUps[3].Name);
                }
            }

            if (questionEntityObstacles != null && questionEntityObstacles.Count > 0)
            {
                while (text.Contains("(Obstacle1)"))
                {
                    text = text.Replace("(Obstacle1)", questionEntityObstacles[0].Name);
                }
                while (text.Contains("(Obstacle2)"))
                {
                    text = text.Replace("(Obstacle2)", questionEntityObstacles[1].Name);
                }
                while (text.Contains("(Obstacle3)"))
                {
                    text = text.Replace("(Obstacle3)", questionEntityObstacles[2].Name);
                }
                while (text.Contains("(Obstacle4)"))
                {
                    text = text.Replace("(Obstacle4)", questionEntityObstacles[3].Name);
                }
            }

            if (questionEntityObstaclesHeight != null && questionEntityObstaclesHeight.Count > 0)
            {
                while (text.Contains("(Obstacle1)"))
                {
                    text = text.Replace("(Obstacle1)", questionEntityObstaclesHeight[0].Name);
                }
                while (text.Contains("(Obstacle2)"))
                {
                    text = text.Replace("(Obstacle2)", questionEntityObstaclesHeight[1].Name);
                }
                while (text.Contains("(Obstacle3)"))
                {
                    text = text.Replace("(Obstacle3)", questionEntityObstaclesHeight[2].Name);
                }
                while (text.Contains("(Obstacle4)"))
                {
                    text = text.Replace("(Obstacle4)", questionEntityObstaclesHeight[3].Name);
                }
            }

            if (questionEntityLocation != null && questionEntityLocation.Count > 0)
            {
                while (text.Contains("(Location1)"))
                {
                    text = text.Replace("(Location1)", questionEntityLocation[0].Name);
                }
                while (text.Contains("(Location2)"))
                {
                    text = text.Replace("(Location2)", questionEntityLocation[1].Name);
                }
                while (text.Contains("(Location3)"))
                {
                    text = text.Replace("(Location3)", questionEntityLocation[2].Name);
                }
                while (text.Contains("(Location4)"))
                {
                    text = text.Replace("(Location4)", questionEntityLocation[3].Name);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + ". stacktrace: " + e.StackTrace);
        }

        try
        {
            // Upper-cases the first character using the current culture. Enumerable.First throws
            // on text with no characters, and the catch then returns the text as it is.
            var firstLetter = text.First();
            return firstLetter.ToString().ToUpper() + text.Substring(1);
        }
        catch
        {
            return text;
        }
    }
}
