/*
 * Embedded-resource store that registers the assembly holding Data.LoaderClass under the name
 * "Data".
 */
using CommonStore;

namespace ZANG_Licensing
{
    public class LicenseEmbeddedDatastore : Embeddedstore
    {
        protected const string ASSEMBLY = "Data";

        protected LicenseEmbeddedDatastore()
        {
            AddAssembly(ASSEMBLY, typeof(Data.LoaderClass));
        }
    }
}
