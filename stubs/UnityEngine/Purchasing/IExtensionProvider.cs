// Stand-in for UnityEngine.Purchasing.IExtensionProvider: hands out store-specific extensions.
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }
}
