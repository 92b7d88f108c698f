/*
 * Keeps the current display language and points the shared ProFont UIFont prefab at a matching
 * dynamic font. Init restores the language from the PlayerPrefs key "Language", or uses simplified
 * Chinese if that key is absent. Set stores the new choice under the same key. Both then reload
 * the font, and Instance is only assigned once Awake has run.
 */
using UnityEngine;

/// <summary>
/// 对显示语言进行管理
/// </summary>
public class LanguageSupervise : MonoBehaviour
{
    public static LanguageSupervise Instance;
    public Language _Language
    {
        get;
        private set;
    }

    void Awake()
    {
        Instance = this;
    }

    public void Init()
    {
        if (PlayerPrefs.HasKey("Language"))
        {
            _Language = (Language)PlayerPrefs.GetInt("Language");
        }
        else
        {
            _Language = Language.SimplifiedChinese;
        }
        SetFonts();
    }

    public void Set(Language newlanguage)
    {
        _Language = newlanguage;
        Debug.Log(_Language);
        PlayerPrefs.SetInt("Language",(int)_Language);
        SetFonts();
    }

    private void SetFonts()
    {
        GameObject profontpre = Resources.Load("Fonts/ProFont") as GameObject;
        UIFont profont = profontpre.GetComponent<UIFont>();

        switch (_Language)
        {
            case Language.SimplifiedChinese:
                // Simplified Chinese picks an iOS font folder on iPhone and an Android folder on
                // every other platform, traditional Chinese uses one common folder, and any other
                // language leaves the prefab's current font in place.
                profont.dynamicFont = Resources.Load("FontsAssets/" + _Language+(Application.platform ==RuntimePlatform.IPhonePlayer?"/ios":"/android")) as Font;
                break;
            case Language.TraditionalChinese:
                profont.dynamicFont = Resources.Load("FontsAssets/" + _Language + "/common") as Font;
                break;
            default:
                break;
        }

        profontpre = null;
    }


}
