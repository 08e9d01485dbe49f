// The maker's SDK, core types: errors, enums, question styles and the JSON decoder the game uses.
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;


namespace Syranex.Core
{
    /// <summary>An error or notice for the player; raising it hands it to whoever listens (the error view).</summary>
    public class SyranexError
    {
        public static event Action<SyranexError> SyranexErrorEvent;

        public string ErrorMessage { get; private set; }
        public string ErrorDetails { get; private set; }
        public StackTrace ErrorStackTrace { get; private set; }
        public bool IsError { get; private set; }

        /// <summary>details may be text or a Hashtable (written out as "key: value" lines). isError false shows the message itself.</summary>
        public static void ThrowSyranexError(string message, object details = null, StackTrace trace = null, bool isError = false)
        {
            var table = details as Hashtable;
            var text = table == null ? details?.ToString() ?? ""
                : string.Join("\n", table.Keys.Cast<object>().Select(k => k + ": " + table[k]));
            SyranexErrorEvent?.Invoke(new SyranexError { ErrorMessage = message ?? "", ErrorDetails = text, ErrorStackTrace = trace, IsError = isError });
        }
    }

    public class QuestionStyle
    {
        public enum QuestionStyleType { standalone, questionvh, switched, vhgrid_multichoice, vhgrid_colorgrid, WordProblem }

        public static QuestionStyleType Parse(string style) =>
            Enum.TryParse(style, true, out QuestionStyleType t) ? t : QuestionStyleType.standalone;
    }
}

namespace Syranex.Core.Subject
{
    /// <summary>The files spell the subjects several ways; the spellings of one subject share its value.</summary>
    public enum SubjectType
    {
        MATH = 0, math = 0, Math = 0, maths = 0, MATHEMATICS = 0,
        PROG = 1, PROGRAMMING = 1, Programming = 1,
        english = 2,
    }
}

namespace Syranex.Core.Gender
{
    /// <summary>0 is no gender given.</summary>
    public enum GenderType { male = 1, BOY = 1, female = 2, GIRL = 2 }
}

namespace Syranex.Core.TutorialIds
{
    public enum TutorialId { PART_01 = 1, PART_02, PART_03, PART_04, PART_05, PART_06, PART_07, PART_08, PART_09 }
}

namespace Syranex.Core.JsonTools
{
    /// <summary>Decodes JSON into Hashtable (objects), ArrayList (arrays), float (numbers), string, bool and null; null when the text is not JSON.</summary>
    public static class Json
    {
        public static object JsonDecode(string json)
        {
            if (json == null) return null;
            int i = 0;
            try
            {
                var value = Parse(json, ref i);
                Skip(json, ref i);
                return i == json.Length ? value : null;
            }
            catch (FormatException) { return null; }
            catch (IndexOutOfRangeException) { return null; }
        }

        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object Parse(string s, ref int i)
        {
            Skip(s, ref i);
            char c = s[i];
            if (c == '{')
            {
                var table = new Hashtable();
                i++; Skip(s, ref i);
                if (s[i] == '}') { i++; return table; }
                while (true)
                {
                    Skip(s, ref i);
                    if (s[i] != '"') throw new FormatException();
                    var key = ParseString(s, ref i);
                    Skip(s, ref i);
                    if (s[i++] != ':') throw new FormatException();
                    table[key] = Parse(s, ref i);
                    Skip(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    if (s[i++] == '}') return table;
                    throw new FormatException();
                }
            }
            if (c == '[')
            {
                var list = new ArrayList();
                i++; Skip(s, ref i);
                if (s[i] == ']') { i++; return list; }
                while (true)
                {
                    list.Add(Parse(s, ref i));
                    Skip(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    if (s[i++] == ']') return list;
                    throw new FormatException();
                }
            }
            if (c == '"') return ParseString(s, ref i);
            foreach (var word in new[] { "true", "false", "null" })
                if (string.CompareOrdinal(s, i, word, 0, word.Length) == 0)
                {
                    i += word.Length;
                    return word == "null" ? null : (object)(word == "true");
                }
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            return float.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static string ParseString(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;
            while (s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\') { sb.Append(c); continue; }
                c = s[i++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                    default: sb.Append(c); break;
                }
            }
            i++;
            return sb.ToString();
        }
    }
}
