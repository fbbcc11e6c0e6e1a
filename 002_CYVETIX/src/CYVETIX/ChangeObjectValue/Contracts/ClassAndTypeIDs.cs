/*
 * Resolves schema names to GUIDs through the schema reader during the class's static
 * initialization, then keeps them in public static fields.
 */
using System;
using update4u.SPS.DataLayer;

namespace CYVETIX.ChangeObjectValue.Contracts
{
    /// <summary>
    /// Class and type IDs resolved via SPSDataEngineSchemaReader.
    /// </summary>
    public static class ClassAndTypeIDs
    {
        public static Guid PDRContentWidgetTemplateCustom = SPSDataEngineSchemaReader.ClassGetIDFromName("PDRContentWidgetTemplateCustom");
        /// <summary>
        /// These fields are mutable statics rather than readonly, so any code can reassign them
        /// after the lookup.
        /// </summary>
        public static Guid SchemaVersion = SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaVersion");
        /// <summary>
        /// Uses the type lookup rather than the class lookup used by the two fields above.
        /// </summary>
        public static Guid PDRContentWidgetTypeWizard = SPSDataEngineSchemaReader.TypeGetIDFromName("PDRContentWidgetTypeWizard");
    }
}
