/// <summary>
/// Kind of model library; the name goes into paths, keys and the server's "types"
/// </summary>
public enum MType
{
	model,
	carveImage
}
