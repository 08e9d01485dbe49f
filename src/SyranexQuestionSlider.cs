/*
 * Highlights the number label that matches a slider's current value. SetupNumbers must run before
 * ValueChange. It picks the small or the big label row and activates only that row. It names each
 * label and its Text after its number and marks the first label as selected. Each later
 * ValueChange call fades the label named by previousNumber, highlights the label named by the
 * slider's current value, and stores that value as the new previousNumber. Labels are looked up by
 * name, so every value the slider can take must match a name that SetupNumbers wrote.
 */
using UnityEngine;
using UnityEngine.UI;

public class SyranexQuestionSlider : MonoBehaviour
{
    public Color SelectedColor;
    public Color FadeColor;
    public int SelectedSize;
    public int FadeSize;
    private Slider _slider;
    private Transform _numbersSmall;
    private Transform _numbersBig;
    /// <summary>
    /// Value of the label that is highlighted now. ValueChange uses it as the lookup name for
    /// fading that label, and SetupNumbers resets it to min.
    /// </summary>
    private int previousNumber;
    /// <summary>
    /// Chosen by SetupNumbers and read by ValueChange to decide which label row to search.
    /// </summary>
    private bool _small;

    // Use this for initialization
    private void Start()
    {
        SetupSlider();
    }

    /// <summary>
    /// Caches the Slider and the two label containers, which are siblings found by name under the
    /// parent. It fills only fields that are still null, so calling it from both Start and
    /// SetupNumbers is harmless.
    /// </summary>
    private void SetupSlider()
    {
        if (_slider == null)
        {
            _slider = GetComponent<Slider>();
        }
        if (_numbersSmall == null)
        {
            _numbersSmall = transform.parent.Find("NumbersSmall");
        }
        if (_numbersBig == null)
        {
            _numbersBig = transform.parent.Find("NumbersBig");
        }
    }

    public void ValueChange()
    {
        if (_small)
        {
            _numbersSmall.Find(previousNumber.ToString()).GetChild(0).GetComponent<Text>().fontSize = FadeSize;
            _numbersSmall.Find(previousNumber.ToString()).GetChild(0).GetComponent<Text>().color = FadeColor;
            // The int cast truncates the slider value, while the next lookup uses the float's own
            // string. For a whole-number value such as 4f, both give the name "4".
            previousNumber = (int)_slider.value;
            _numbersSmall.Find(_slider.value.ToString()).GetChild(0).GetComponent<Text>().fontSize = SelectedSize;
            _numbersSmall.Find(_slider.value.ToString()).GetChild(0).GetComponent<Text>().color = SelectedColor;
        }
        else
        {
            // The big labels' Text sits one level deeper too, where SetupNumbers writes it.
            _numbersBig.Find(previousNumber.ToString()).GetChild(0).GetComponent<Text>().fontSize = FadeSize;
            _numbersBig.Find(previousNumber.ToString()).GetChild(0).GetComponent<Text>().color = FadeColor;
            previousNumber = (int)_slider.value;
            _numbersBig.Find(_slider.value.ToString()).GetChild(0).GetComponent<Text>().fontSize = SelectedSize;
            _numbersBig.Find(_slider.value.ToString()).GetChild(0).GetComponent<Text>().color = SelectedColor;
        }
    }

    public void SetupNumbers(int min, int max, bool small)
    {
        _small = small;
        // SetupNumbers may run before Start, so the cached references are filled here first.
        SetupSlider();
        _numbersSmall.gameObject.SetActive(small);
        _numbersBig.gameObject.SetActive(!small);
        var root = _numbersSmall;
        if (!small)
        {
            root = _numbersBig;
        }
        // Integer step between labels. For example, min 1, max 10 and 5 children give (10 - 1 + 1)
        // / 5 = 2, which produces labels 1, 3, 5, 7 and 9.
        var multiply = (max - min + 1) / root.childCount;
        for (var i = 0; i < root.childCount; i++)
        {
            var text = root.GetChild(i).GetChild(0).GetComponent<Text>();
            // The child is renamed so that ValueChange can find it by the slider value.
            root.GetChild(i).name = (min + (i * multiply)).ToString();
            text.name = (min + (i * multiply)).ToString();
            text.text = (min + (i * multiply)).ToString();
            if (i == 0)
            {
                text.fontSize = SelectedSize;
                text.color = SelectedColor;
            }
            else
            {
                text.GetComponent<Text>().fontSize = FadeSize;
                text.GetComponent<Text>().color = FadeColor;
                
            }
            
        }
        // Matches label 0, which was highlighted above, so the first ValueChange fades the correct
        // label.
        previousNumber = min;
    }
}
