// Stand-in for namespaces the game only imports with `using` and never uses: DOTween, HOTween, Doozy, Spine modules, ZestKit, dotmore, JsonFx
// (must stay empty: the files also import Newtonsoft.Json), Post-processing Stack v1, and stray usings of unknown origin.
// A namespace exists in a referenced assembly only if it holds a type, hence one internal, unreachable anchor class in each.
namespace DG.Tweening { internal static class UsingOnlyAnchor { } }
namespace Holoville.HOTween { internal static class UsingOnlyAnchor { } }
namespace Doozy.Engine.UI { internal static class UsingOnlyAnchor { } }
namespace Spine.Unity.Modules { internal static class UsingOnlyAnchor { } }
namespace Prime31.ZestKit { internal static class UsingOnlyAnchor { } }
namespace mattmc3.dotmore.Collections.Generic { internal static class UsingOnlyAnchor { } }
namespace JsonFx.Json { internal static class UsingOnlyAnchor { } }
namespace UnityEngine.PostProcessing { internal static class UsingOnlyAnchor { } }
namespace Cardificer { internal static class UsingOnlyAnchor { } }
namespace Xp { internal static class UsingOnlyAnchor { } }
namespace Gameplay { internal static class UsingOnlyAnchor { } }
namespace Tools.Event { internal static class UsingOnlyAnchor { } }
namespace Helpers { internal static class UsingOnlyAnchor { } }
namespace Src.Analytics { internal static class UsingOnlyAnchor { } }
namespace C2.Client { internal static class UsingOnlyAnchor { } }
namespace Client.Utils { internal static class UsingOnlyAnchor { } }
namespace IxmelixAndroid.Scripts.Code.AndroidAdapter { internal static class UsingOnlyAnchor { } }
namespace Assets.Scripts.Common.UI { internal static class UsingOnlyAnchor { } }
namespace UIAnimations { internal static class UsingOnlyAnchor { } }
