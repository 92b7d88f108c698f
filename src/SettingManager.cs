/*
 * Handles settings actions. Cache clearing measures the persistent "mimi" folder, asks for
 * confirmation and deletes its subfolders except the local upload folder. Logout confirms, logs
 * the user out and loads the Login scene.
 */
using System.Text;
using System.IO;
using UnityEngine;
using BestHTTP;

public class SettingManager : MonoBehaviour
{
    


    /// <summary>
    /// 修改密码.
    /// </summary>
    /// <param name="pnl"></param>
    public void OnModifyPwd(GameObject pnl)
    {

    }

    /// <summary>
    /// 清除缓存.
    /// </summary>
    public void OnClearCache()
    {
        string cachePath = Application.persistentDataPath + "/mimi/";
        StringBuilder sb = new StringBuilder("缓存：");
        // Bytes divided by 1048576 give megabytes with two decimals, so 5242880 bytes shows
        // "5.00".
        sb.Append((Globe.GetDirectoryLength(cachePath) / 1048576f).ToString("0.00"));
        sb.Append("MB\n是否清除缓存？");
        ShowSupervise._Instance.ShowDialogBox(sb.ToString(), delegate
        {
            string[] chacheDiretory = Directory.GetDirectories(cachePath);
            foreach (string diretory in chacheDiretory)
            {
                // Skips the folder whose path plus a trailing slash equals LocalUploadResPath.
                if (diretory + "/" == MMUtils._MPath.LocalUploadResPath)
                    continue;

                // A folder that fails to delete is skipped silently, the rest are still tried, and
                // the tip shows either way.
                try
                {
                    Directory.Delete(diretory, true);
                }
                catch
                {
                }
            }
            ShowSupervise._Instance.ShowTip(23);
        });
    }

    /// <summary>
    /// 检查更新.
    /// </summary>
    public void OnCheckUpdate(GameObject pnl)
    {
    }

    /// <summary>
    /// 用户协议
    /// </summary>
    public void OnUserAgreement()
    {
    }


    /// <summary>
    /// 退出
    /// </summary>
    public void OnLogout()
    {
        ShowSupervise._Instance.ShowDialogBox(41, delegate
        {
            //退出登录
            User._User.LogoutUser();

            // Scene loading happens only after LogoutUser returns.
            Application.LoadLevel("Login");
        });
    }

}
