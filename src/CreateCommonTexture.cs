/// <summary>
/// Supplies textures on Android, either from the gallery through a Java plugin or from the camera
/// through the CaptureObj prefab. Init must run first so that the callbacks are set. The plugin
/// reports the chosen file back to the TextureSupervise object's GetTexture_FromGallary_Finished,
/// which calls Create_FromGallery_Finished to load it through PhotoController.
/// </summary>
public class CreateCommonTexture : CreateTexture
{
    private UnityEngine.AndroidJavaClass jc;
    private UnityEngine.AndroidJavaObject jo;
    private System.Action OnCanceled;
    private System.Action<UnityEngine.Texture2D> OnFinished;
    private bool IsEdit;

    public CreateCommonTexture()
    {
        this.jc = new UnityEngine.AndroidJavaClass("com.gartalio.PhotoController.GetPicCut");
    }
    public override void Init(bool isEdit, System.Action<UnityEngine.Texture2D> finished, System.Action canceled)
    {
        this.IsEdit = isEdit;
        this.OnFinished = finished;
        this.OnCanceled = canceled;
    }
    public override void Create_FromGallery()
    {
        // The plugin receives the receiving object name, the method name and the app's persistent
        // data path.
        this.jo = this.jc.CallStatic<UnityEngine.AndroidJavaObject>("getInstance", new object[]
        {
            "TextureSupervise",
            "GetTexture_FromGallary_Finished",
            UnityEngine.Application.persistentDataPath
        });
        this.jo.Call("startPicCut", new object[]
        {
            "album"
        });
    }
    public override void Create_FromGallery_Finished(string result)
    {
        System.Text.StringBuilder PhotoPath = new System.Text.StringBuilder("file:///");
        PhotoPath.Append(result);
        Task t = new Task(PhotoController.Instance.LoadTexture(PhotoPath.ToString(), this.LoadTextureFinished, null), true);
    }
    private void LoadTextureFinished(UnityEngine.Texture2D CaptureTex)
    {
        // The texture reaches OnFinished only when IsEdit is false and a callback was given.
        if (this.IsEdit)
        {
        }
        else if (this.OnFinished != null)
        {
            this.OnFinished(CaptureTex);
        }
    }

    public override void Create_FromCapture()
    {
        UnityEngine.GameObject go = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/CaptureObj"));
        // Capture reuses LoadTextureFinished, so the IsEdit rule applies; cancelling goes straight
        // to OnCanceled.
        go.GetComponent<CaptureController>().Init(this.LoadTextureFinished, this.OnCanceled);
    }
}
