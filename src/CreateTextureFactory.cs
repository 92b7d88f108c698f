/// <summary>
/// Factory that returns a new CreateCommonTexture on every call.
/// </summary>
public class CreateTextureFactory : TextureFactory
{
    public override CreateTexture Create_Texture()
    {
        return new CreateCommonTexture();
    }
}
