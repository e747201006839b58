/*
 * Fills the sibling Text with a localized string once injection finishes, using key and args. When
 * DrivenFromCode is set, it leaves the text for callers to set through SetText.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour
{
    [Inject]
    LocalizationService localization;
    public bool DrivenFromCode;
    public string key = string.Empty;
    public string[] args = new string[0];

    private Text text;

    [PostInject]
    void Init()
    {
        text = GetComponent<Text>();
        if (!DrivenFromCode)
            SetText(key, args);
    }

    public void SetText(string key, params object[] args)
    {
        text.text = localization.Text(key, args);
    }
}
