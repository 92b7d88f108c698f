/// <summary>
/// Abstract texture source: Init stores the edit flag and callbacks before a gallery or camera
/// request is made.
/// </summary>
public abstract class CreateTexture
{
    public abstract void Init(bool isEdit, System.Action<UnityEngine.Texture2D> finished, System.Action canceled);
    public abstract void Create_FromGallery();
    public abstract void Create_FromGallery_Finished(string result);
    public abstract void Create_FromCapture();
}
