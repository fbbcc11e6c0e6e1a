/*
 * Describes one class attribute for changing object values. Unlike AttributeValue, it has a Type
 * string and no ID or value.
 */
namespace EVMETO.ChangeObjectValue.Contracts.DataContracts
{
    public class ChangeObjectValueClassAttribute
    {
        public string AttributeName { get; set; }
        public string ClassName { get; set; }
        /// <summary>
        /// This is a plain bool here, whereas AttributeValue gets its flag from an integer column.
        /// </summary>
        public bool UpdateNull { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool PrefillValue { get; set; }
        public string PrefillASQL { get; set; }
    }
}
