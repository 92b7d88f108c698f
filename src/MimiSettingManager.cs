/*
 * Backs the settings screen. On start it sets the traditional-Chinese toggle pair from the current
 * language and writes the version label. Outside the formal version it also hides the check-update
 * and bind-account buttons and restacks the remaining children. Its handlers open sub-pages,
 * switch the language, clear cached folders after confirmation, run an update check and log out.
 */
using System.IO;
using System.Text;
using UnityEngine;

public class MimiSettingManager : MonoBehaviour
{
    GameObject checkUpdate; 

    public UILabel VersionCodeLab;
    public GameObject _BtnOffTraditionnal;
    public GameObject _BtnOnTraditionnal;


    private void Start()
    {
        // Exactly one of the pair is active: the off button shows while traditional Chinese is
        // selected.
        _BtnOffTraditionnal.SetActive(LanguageSupervise.Instance._Language == Language.TraditionalChinese);
        _BtnOnTraditionnal.SetActive(!_BtnOffTraditionnal.activeSelf);
        if (!MMUtils._MApp._IsFormalVersion)
        {
            int childCounter = 0;
            for (int i = 0; i < this.transform.childCount; i++)
            {
                if (this.transform.GetChild(i).name == "btn_check" || this.transform.GetChild(i).name == "btn_bindAccount")
                {
                    this.transform.GetChild(i).gameObject.SetActive(false);
                }
                else
                {
                    // Kept children are restacked top-down from y = 730 in steps of 154, in child
                    // order, closing the hidden buttons' gaps; the third kept child lands at 422.
                    this.transform.GetChild(i).localPosition = new Vector3(0.0f, 730.0f - 154 * childCounter, 0.0f);
                    childCounter++;
                }
            }
        }

        VersionCodeLab.text = ShowSupervise._Instance.GetText(51) + MMUtils._MApp._Version;
    }

    public void OnBindAccount()
    {
        MainManagerController.Page.NewPage(PageTable.BindAccount.ToString());
    }

    public void TraditionalOn()
    {
        _BtnOffTraditionnal.SetActive(true);
        _BtnOnTraditionnal.SetActive(false);
        LanguageSupervise.Instance.Set(Language.TraditionalChinese);
    }

    public void TraditionalOff()
    {
        _BtnOffTraditionnal.SetActive(false);
        _BtnOnTraditionnal.SetActive(true);
        LanguageSupervise.Instance.Set(Language.SimplifiedChinese);
    }


    public void OnModifyPwd()
    {
        MainManagerController.Page.NewPage(PageTable.ModifyPwd.ToString());
    }

    public void OnClearCache()
    {
        string fileDir = Application.persistentDataPath + "/mimi/";
        StringBuilder sbCacheInfo = new StringBuilder("缓存：");
        // Bytes divided by 1048576 give megabytes with two decimals; for example 3145728 bytes
        // shows 3.00.
        sbCacheInfo.Append((Globe.GetDirectoryLength(fileDir) / 1048576f).ToString("0.00"));
        sbCacheInfo.Append("MB\n是否清除缓存？");
        ShowSupervise._Instance.ShowDialogBox(sbCacheInfo.ToString(), () =>
        {
            foreach (string directory in Directory.GetDirectories(fileDir))
            {
                // Skips the upload folder by comparing each subfolder plus a trailing slash with
                // LocalUploadResPath. Files lying directly in the mimi folder are not deleted, and
                // a failed delete is swallowed so the remaining folders are still tried.
                if (directory + "/" == MMUtils._MPath.LocalUploadResPath)
                    continue;

                try
                {
                    Directory.Delete(directory, true);
                }
                catch { }
            }

            ShowSupervise._Instance.ShowTip(23);
        }, null);
    }

    public void OnCheckUpdate()
    {
        // Destroys any earlier update-check object first, so only one exists under this transform.
        if (checkUpdate != null)
        {
            Destroy(checkUpdate);
            checkUpdate = null;
        }
        checkUpdate = Units.LoadPreb("CheckUpdate", this.transform);
        checkUpdate.GetComponent<CheckUpdateManager>().OnCheckUpdateRequest();
    }

    public void OnUserAgreement()
    {
        MainManagerController.Page.NewPage(PageTable.UserAgreement.ToString());
    }



    public void OnLogout()
    {
        ShowSupervise._Instance.ShowDialogBox(41, () =>
        {
            User._User.LogoutUser();
            Application.LoadLevel("Login");
        }, null);
    }
}
