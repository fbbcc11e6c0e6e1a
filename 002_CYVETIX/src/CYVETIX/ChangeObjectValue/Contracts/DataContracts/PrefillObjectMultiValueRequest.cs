using System;

namespace CYVETIX.ChangeObjectValue.Contracts.DataContracts
{
    // Contains the properties needed to prefill attributes on objects for a given widgetId
    public class PrefillObjectMultiValueRequest
    {
        public Guid WidgetID { get; set; }
        /// <summary>
        /// May hold several objects, and one prefill call covers all of them.
        /// </summary>
        public Guid[] ObjectIDs { get; set; }
    }
}
