/*
 * Carries one attribute's metadata and value. FromDataRow builds it from a data row and turns its
 * integer flag columns into booleans.
 */
using System;
using System.Data;

namespace CYVETIX.ChangeObjectValue.Contracts.DataContracts
{
    /// <summary>
    /// Represents an attribute value with its metadata.
    /// </summary>
    public class AttributeValue
    {
        /// <summary>
        /// Filled from the row's ID column, not from a column named AttributeID.
        /// </summary>
        public Guid AttributeID { get; set; }
        public string AttributeName { get; set; }
        public string Name { get; set; }
        public string ClassName { get; set; }
        /// <summary>
        /// FromDataRow never sets Value, so it stays null until assigned elsewhere.
        /// </summary>
        public object Value { get; set; }
        public bool UpdateNull { get; set; }
        public bool PrefillValue { get; set; }
        public string PrefillASQL { get; set; }

        /// <summary>
        /// Factory method to create an AttributeValue from a DataRow.
        /// </summary>
        public static AttributeValue FromDataRow(DataRow row)
        {
            // ID and both integer columns use non-nullable types, so a DBNull there makes Field
            // throw. The string columns may come back null.
            return new AttributeValue
            {
                AttributeID = row.Field<Guid>("ID"),
                ClassName = row.Field<string>("ClassName"),
                Name = row.Field<string>("Name"),
                PrefillASQL = row.Field<string>("PrefillASQL"),
                PrefillValue = row.Field<int>("PrefillValue") == 1,
                UpdateNull = row.Field<int>("UpdateNull") == 1,
                AttributeName = row.Field<string>("AttributeName")
            };
        }
    }
}
