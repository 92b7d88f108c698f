/// <summary>
/// Abstract factory whose subclasses choose the CreateTexture implementation.
/// </summary>
public abstract class TextureFactory
{
    public abstract CreateTexture Create_Texture();
}
