// Stand-in for Unity (UnityEngine): namespaces that files name in a using and use nothing from
namespace UnityEngine.UI
{
}
