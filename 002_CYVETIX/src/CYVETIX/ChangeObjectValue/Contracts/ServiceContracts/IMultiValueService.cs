using CYVETIX.ChangeObjectValue.Contracts.DataContracts;
using System;

namespace CYVETIX.ChangeObjectValue.Contracts.ServiceContracts
{
    public interface IMultiValueService
    {
        /// <summary>
        /// Updates multiple attribute values on a single object.
        /// </summary>
        /// <param name="request">An object providing attribute property names and values</param>
        /// <param name="actionObjectID">Object id</param>
        void UpdateMultiple(object request, Guid actionObjectID);

        /// <summary>
        /// retrieves attribute values from a specified object.
        /// </summary>
        /// <param name="request">Required fields, widgetId and array of object ids</param>
        /// <returns>Array of attribute values</returns>
        AttributeValue[] GetPrefillData(PrefillObjectMultiValueRequest request);
    }
}
