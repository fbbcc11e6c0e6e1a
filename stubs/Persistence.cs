// Stand-in for the host platform's persistence: IDbProvider and one that answers on the
// in-memory DataStore. The stand-in has no security, so secured and unsecured reads are alike.
namespace Matrix42.Persistence.Contracts
{
    using System.Data;
    using update4u.SPS.DataLayer;

    /// <summary>
    /// Reads and writes the fragments of a class.
    /// </summary>
    public interface IDbProvider
    {
        /// <summary>
        /// Reads the columns of the class's fragments that <paramref name="where"/> selects.
        /// </summary>
        DataTable GetData(string className, string columns, string where);

        /// <summary>
        /// Reads as <see cref="GetData"/> does, without checking the caller's rights.
        /// </summary>
        DataTable GetUnsecureData(string className, string columns, string where);

        /// <summary>
        /// Sets each of the columns to the value at the same position, on the fragments that
        /// <paramref name="where"/> selects.
        /// </summary>
        void Update(string className, string columns, string values, string where);
    }

    /// <summary>
    /// The IDbProvider on the current <see cref="DataStore"/>.
    /// </summary>
    public class DataStoreDbProvider : IDbProvider
    {
        /// <inheritdoc />
        public DataTable GetData(string className, string columns, string where)
        {
            return DataStore.Current.Query(className, columns, where, out _);
        }

        /// <inheritdoc />
        public DataTable GetUnsecureData(string className, string columns, string where)
        {
            return this.GetData(className, columns, where);
        }

        /// <inheritdoc />
        public void Update(string className, string columns, string values, string where)
        {
            DataStore.Current.Update(className, columns, values, where);
        }
    }
}
