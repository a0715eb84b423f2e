// Stand-in for the BepInEx plug-in loader's types and R2API's language module.
namespace BepInEx
{
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour;

    public class BepInPlugin(string GUID, string Name, string Version) : Attribute;

    public class BepInDependency(string DependencyGUID) : Attribute;
}

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.strings[key] = value;
    }
}

namespace R2API.Utils
{
    public class R2APISubmoduleDependency(params string[] submoduleName) : Attribute;
}
