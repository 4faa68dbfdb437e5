/*
 * Produces a string by setting a temporary GameObject's name to the input, reading the name back,
 * and then destroying the object.
 */
using Il2CppSystem;
using Il2CppInterop.Runtime;

namespace MorePlayersIL2CPP
{
    public static class StringHelper
    {
        public static Il2CppSystem.String ToIl2CppString(string managedString)
        {
            UnityEngine.GameObject dummy = new UnityEngine.GameObject();
            dummy.name = managedString;
            string result = dummy.name;
            UnityEngine.Object.Destroy(dummy);
            return result;
        }
    }
}
