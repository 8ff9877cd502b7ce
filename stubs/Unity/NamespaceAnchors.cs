// Stand-in for namespaces of Unity and its plug-ins that the project only imports with `using` and never uses
// (SimpleJSON, SimpleInput, Illumetry, UNOweb, HOTween.Core, UnityEngine.Assertions/Profiling/Experimental.U2D,
// Unity.Collections.LowLevel.Unsafe); not their code. One empty public anchor type each, so the imports resolve.
namespace SimpleJSON { public static class SimpleJSONAnchor { } }
namespace SimpleInputNamespace { public static class SimpleInputNamespaceAnchor { } }
namespace Illumetry.Utility { public static class UtilityAnchor { } }
namespace UNOweb { public static class UNOwebAnchor { } }
namespace Holoville.HOTween.Core { public static class CoreAnchor { } }
namespace UnityEngine.Assertions { public static class AssertionsAnchor { } }
namespace UnityEngine.Profiling { public static class ProfilingAnchor { } }
namespace UnityEngine.Experimental.U2D { public static class U2DAnchor { } }
namespace Unity.Collections.LowLevel.Unsafe { public static class UnsafeAnchor { } }
