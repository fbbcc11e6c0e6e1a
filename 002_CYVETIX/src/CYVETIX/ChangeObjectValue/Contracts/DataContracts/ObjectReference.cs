using System;

namespace CYVETIX.ChangeObjectValue.Contracts.DataContracts
{
    /// <summary>
    /// Represents a reference to an object by its entity name and ID.
    /// </summary>
    public class ObjectReference
    {
        /// <summary>
        /// EntityName is free text and is not checked against ID here.
        /// </summary>
        public string EntityName { get; set; }
        public Guid ID { get; set; }
    }
}
