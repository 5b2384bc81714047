// Stand-in for UnityEngine.Purchasing.StandardPurchasingModule: the module handed to ConfigurationBuilder; holds nothing.
namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }
}
