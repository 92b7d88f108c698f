/*
 * Shows the user agreement: Start loads the Resources text asset Xml/UserAgreement into
 * contentLab, and the return button hands control back to LoginController.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class UserAgreement : MonoBehaviour {

    public UILabel contentLab;
    void Start () {
        TextAsset t = Resources.Load("Xml/UserAgreement") as TextAsset;
        contentLab.text = t.text;
    }

    IEnumerator ReadContent()
    {
        yield return new WaitForEndOfFrame();
        using(StreamReader sr = new StreamReader(Application.streamingAssetsPath + "/UserAgreement.txt"))
        {
            contentLab.text = sr.ReadToEnd();
        }
    }

    public void OnReturnBtnClicked()
    {
        LoginController._LoginController.OnReturn();
    }
}
