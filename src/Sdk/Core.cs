// The maker's SDK, core types: errors, enums, question styles and the JSON decoder the game uses.
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;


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
            try
            {
                using var document = JsonDocument.Parse(json);
                return Convert(document.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object Convert(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => e.EnumerateObject().Aggregate(new Hashtable(), (table, p) => { table[p.Name] = Convert(p.Value); return table; }),
            JsonValueKind.Array => new ArrayList(e.EnumerateArray().Select(Convert).ToList()),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.GetSingle(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null,
        };
    }
}
