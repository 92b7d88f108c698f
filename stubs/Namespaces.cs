// Stand-in for outside products' namespaces: empty namespaces for the `using` lines of src/ that take nothing from them
namespace LitJson { }
namespace MMCommon { }
namespace MMCommon.Constants.NotificationType { }
namespace mimi { }
namespace Cartoonishly { }
namespace Framework { }
namespace thelab.mvc { }
namespace UMSDK { }
namespace com.adjust.sdk { }
namespace com.velsaNo.CPlayerPrefs { }
namespace UnityARInterface { }
