// Stand-in for UnityEngine.ISerializationCallbackReceiver: JsonUtility calls these around writing and after filling an object.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
