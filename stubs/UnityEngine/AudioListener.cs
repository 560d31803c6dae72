// Stand-in for the Unity engine (AudioListener): the component the start's audio listener prefab carries; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour { }
}
