/*
 * Gathers Unity log messages into one color-tagged string and shows it in a UI text, with public
 * methods to show, hide, clear, copy or mail it. One instance survives scene loads and is held in
 * a static field that the static Log, Clear and StaticInfo use. It subscribes to logging on enable
 * and unsubscribes on disable.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class DebugConsole : MonoBehaviour
{
    [SerializeField] private Text consoleText;
    [SerializeField] private Text versionText;
    [SerializeField] private Text staticInfoText;
    [SerializeField] private GameObject console;
    [SerializeField] private Button showConsoleButton;
    [SerializeField] private Button hideConsoleButton;

    /// <summary>
    /// Set by the first enabled console; Log and Clear read it without a null check, so they need
    /// it set first.
    /// </summary>
    private static DebugConsole instance;
    private StringBuilder logSB;
    private string logStr;

    private void OnEnable()
    {
        // The first console is kept (DontDestroyOnLoad); a copy that a reloaded scene brings
        // destroys itself.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        Application.logMessageReceived += Application_logMessageReceived;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= Application_logMessageReceived;
    }

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    private void Start()
    {
    }

    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (instance == null)
            return;

        // Errors are red, warnings yellow, and every other type, exceptions and asserts included,
        // white.
        string color = "white";
        if (type == LogType.Error)
        {
            color = "red";
        }
        else if (type == LogType.Warning)
        {
            color = "yellow";
        }
        else
        {
            color = "white";
        }

        // A warning "Low fuel" becomes "<color=yellow>Low fuel\n<trace>(Warning)\n\n</color>".
        logStr += string.Format("<color=" + color + ">{0}</color>",condition + "\n" + stackTrace + "(" + type.ToString() + ")\n\n");

        // Past 10000 characters the whole log, including the entry just added, is wiped rather
        // than trimmed.
        if (logStr.Length > 10000)
        {
            Clear();
        }

        if(consoleText != null)
        {
          consoleText.text = logStr;
        
        }
    }

    public static void Log(string message)
    {
        // Appends only to the shown text, not logStr, so the next log message overwrites it.
        instance.consoleText.text += message;
    }

    public static void Clear()
    {
        instance.logStr = string.Empty;
        instance.consoleText.text = string.Empty;
    }

    public static void StaticInfo(string message)
    {
        if (instance != null)
        {
            instance.staticInfoText.text = message;
        }
    }

    public void DisplayConsole(bool show)
    {
        // Hiding also wipes the collected log.
        if (!show)
            Clear();

        console.SetActive(show);
    }

    public void ClearConsole()
    {
        Clear();
    }

    public void CopyText()
    {
        UniClipboard.SetText(consoleText.text.Replace("</color>", " ").Replace("<color=white>", " ").Replace("<color=red>", " ").Replace("<color=yellow>", " "));
    }

    public void MailText()
    {

		string email = string.Empty ;
		string subject = EscapeURL ("Log");
        string body = EscapeURL(consoleText.text) ;
		Application.OpenURL ("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    public void ClearPrefs()
    {
        PlayerPrefs.DeleteAll();
        Application.Quit();
    }

	string EscapeURL (string text)
	{
		return WWW.EscapeURL (text.Replace("</color>", " ").Replace("<color=white>", " ").Replace("<color=red>", " ").Replace("<color=yellow>", " ")).Replace("+","%20");
	}
}
