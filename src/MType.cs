/// <summary>
/// 模型库类型：名称用于路径、键名及服务器的"types"
/// </summary>
public enum MType
{
	model,
	carveImage,
	expression
}
