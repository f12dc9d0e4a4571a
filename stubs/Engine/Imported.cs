// Namespaces the game imports with `using` but takes nothing from (DOTween, Spine, UniTask, LitJson, HOTween, Firebase,
// Unity's Networking/Purchasing/Playables/UI.Extensions modules, two vendor DLLs): each is declared here with one internal
// placeholder type so that the namespace exists and those `using` lines compile.
namespace DG.Tweening { internal static class ImportedPlaceholder { } }
namespace Spine.Unity { internal static class ImportedPlaceholder { } }
namespace Cysharp.Threading.Tasks { internal static class ImportedPlaceholder { } }
namespace LitJson { internal static class ImportedPlaceholder { } }
namespace Holoville.HOTween { internal static class ImportedPlaceholder { } }
namespace Firebase { internal static class ImportedPlaceholder { } }
namespace Firebase.DynamicLinks { internal static class ImportedPlaceholder { } }
namespace UnityEngine.Networking { internal static class ImportedPlaceholder { } }
namespace UnityEngine.Purchasing { internal static class ImportedPlaceholder { } }
namespace UnityEngine.Playables { internal static class ImportedPlaceholder { } }
namespace UnityEngine.UI.Extensions { internal static class ImportedPlaceholder { } }
namespace CabinetDLL { internal static class ImportedPlaceholder { } }
namespace LibCore { internal static class ImportedPlaceholder { } }
