/// <summary>
/// Scene entry point for picking images. Start sets _Instance and builds one CreateTexture through
/// the factory, and gallery requests are forwarded to it. The plugin's result arrives via
/// GetTexture_FromGallary_Finished, so Start must run before either method is called.
/// </summary>
public class TextureSupervise : UnityEngine.MonoBehaviour
{
    public static TextureSupervise _Instance;
    private CreateTextureFactory createFactory;
    private CreateTexture createTool;
    private void Start()
    {
        _Instance = this;
        this.createFactory = new CreateTextureFactory();
        this.createTool = this.createFactory.Create_Texture();
    }
    public void GetTexture_FromGallary(bool isEdit, System.Action<UnityEngine.Texture2D> onfinished, System.Action canceled)
    {
        this.createTool.Init(isEdit, onfinished, canceled);
        this.createTool.Create_FromGallery();
    }
    public void GetTexture_FromGallary_Finished(string result)
    {
        this.createTool.Create_FromGallery_Finished(result);
    }
}
