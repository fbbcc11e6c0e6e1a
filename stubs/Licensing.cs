// Stand-in for the host platform's licence server: it refuses every key.
namespace update4u.SPS.Licensing
{
    /// <summary>
    /// Answers whether a product key is licensed.
    /// </summary>
    public class Provider
    {
        /// <summary>
        /// The one provider.
        /// </summary>
        public static Provider Instance { get; } = new Provider();

        /// <summary>
        /// Always false: this stand-in has no licence to give.
        /// </summary>
        public bool IsLicensed(string productKey)
        {
            return false;
        }
    }
}
