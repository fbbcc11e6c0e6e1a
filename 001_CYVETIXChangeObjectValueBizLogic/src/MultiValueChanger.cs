/*
 * Builds values for a wizard that changes the same attributes on several objects at once, using
 * the wizard's per-attribute configuration rows. GetPrefillData loads that configuration by widget
 * ID. It first copies values that all selected objects share, then evaluates ASQL default
 * expressions, and returns only ID/value pairs. UpdateMultiple finds the wizard through an action
 * ID and reads object references and values from the request. For each object it writes values
 * into new or existing fragments per class, then saves the object. The injected logger and
 * provider are the only fields; configuration objects are changed in place as values are filled.
 */
namespace CYVETIX.ChangeObjectValue.BizLogic
{
    using Matrix42.Common;
    using Matrix42.Persistence.Contracts;
    using Matrix42.Services.WebApi.Common;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class MultiValueChanger : CYVETIX.ChangeObjectValue.Contracts.ServiceContracts.IMultiValueService
    {
        private readonly ILog logger;
        /// <summary>
        /// Used only by GetWizard, to resolve the widget that belongs to an action.
        /// </summary>
        private readonly IDbProvider dbProvider;

        public MultiValueChanger(ILog logger, IDbProvider dbProvider)
        {
            this.logger = logger;
            this.dbProvider = dbProvider;
        }

        private IEnumerable<Contracts.DataContracts.AttributeValue> ToAttributeValues(DataTable table)
        {
            // The projection is lazy, so FromDataRow runs again each time the result is
            // enumerated; callers here enumerate it several times (Count, Where, GroupBy).
            return table.Rows.Cast<DataRow>().Select(row => Contracts.DataContracts.AttributeValue.FromDataRow(row));
        }

        public Contracts.DataContracts.AttributeValue[] GetPrefillData(CYVETIX.ChangeObjectValue.Contracts.DataContracts.PrefillObjectMultiValueRequest request)
        {
            var attributeValues = this.GetAttributeValues(request);
            // The capacity is an upper bound because the two fill steps take disjoint sets
            // (PrefillValue true versus false), so each configured attribute is added at most
            // once.
            var outValues = new List<Contracts.DataContracts.AttributeValue>(attributeValues.Count());

            // This step throws when no objects are selected, even if no attribute is marked for
            // prefill, so the ASQL step never runs in that case.
            this.FillWherePrefillSelected(attributeValues, request, ref outValues);
            this.FillWherePrefillAsqlGiven(attributeValues, ref outValues);
            // Only AttributeID and Value are copied, so names, ASQL text and flags are not
            // returned to the caller.
            return outValues.Select(a => new Contracts.DataContracts.AttributeValue { AttributeID = a.AttributeID, Value = a.Value }).ToArray();
        }

        private void FillWherePrefillAsqlGiven(
                IEnumerable<Contracts.DataContracts.AttributeValue> attributeValues,
                ref List<Contracts.DataContracts.AttributeValue> outValues)
        {
            foreach (var attributeValue in attributeValues.Where(v => !v.PrefillValue && !string.IsNullOrEmpty(v.PrefillASQL)))
            {
                // Leading '=' characters are removed before evaluation, e.g. '==X' becomes 'X'.
                var asql = attributeValue.PrefillASQL.TrimStart('=');
                DataTable defaultValueResult;
                try
                {
                    // The expression is evaluated with an empty filter and aliased as MyColumn so
                    // the result can be read by a fixed column name below.
                    defaultValueResult = update4u.SPS.DataLayer.FragmentRequestBase.SimpleLoad(
                            Contracts.ClassAndTypeIDs.SchemaVersion,
                            asql + " AS MyColumn",
                            string.Empty);
                }
                catch (Exception e)
                {
                    this.logger.Error($"UpdateObjectMultiValue: Error while fetching ASQL default value '{attributeValue.PrefillASQL}' for {attributeValue.ClassName}.{attributeValue.AttributeName}", e);
                    // Rethrowing means one failing expression aborts the whole prefill, not just
                    // this attribute.
                    throw;
                }
                // A null result or zero rows leaves the attribute out of the output instead of
                // setting it to null.
                if (defaultValueResult?.Rows.Count > 0) 
                {
                    attributeValue.Value = defaultValueResult.Rows[0]["MyColumn"];
                    outValues.Add(attributeValue);
                }
            }
        }

        private void FillWherePrefillSelected(
                IEnumerable<Contracts.DataContracts.AttributeValue> attributeValues,
                Contracts.DataContracts.PrefillObjectMultiValueRequest request, ref List<Contracts.DataContracts.AttributeValue> outValues)
        {
            // A null ObjectIDs array fails here with a NullReferenceException from the Length
            // access.
            if (request.ObjectIDs.Length == 0)
            {
                throw new Exception("No objects were selected.");
            }

            // for every class
            foreach (var attributeValueInClass in attributeValues.Where(v => v.PrefillValue).GroupBy(g => g.ClassName))
            {
                var className = attributeValueInClass.Key;
                if (!update4u.SPS.DataLayer.SPSDataEngineSchemaReader.ClassExists(className))
                {
                    throw new Exception($"The class '{className}' does not exist, but is selected to be prefilled by the wizard {request.WidgetID}");
                }
                // One query per class loads every prefill attribute of that class for all selected
                // objects, e.g. IDs a and b give the filter "[Expression-ObjectID] IN ('a','b')".
                var prefillTable = update4u.SPS.DataLayer.FragmentRequestBase.SimpleLoad(
                        update4u.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName(className),
                        string.Join(",", attributeValueInClass.Select(v => v.AttributeName)),
                        "[Expression-ObjectID] IN ('" + string.Join("','", request.ObjectIDs) + "')");
                var objectsToPrefill = prefillTable.Rows.Cast<DataRow>();

                // for every attribute
                foreach (var attributeValue in attributeValueInClass.Where(attribute => objectsToPrefill.Select(row => row[attribute.AttributeName]).Distinct().Count() == 1))
                {
                    // Only attributes whose loaded rows hold exactly one distinct value reach
                    // here. For example, 'A','A','A' gives 'A', while 'A','B' leaves the attribute
                    // out, and DBNull counts as a value. Because all rows agree, row 0 supplies
                    // the value. With zero rows the distinct count is 0, so nothing is added.
                    attributeValue.Value = prefillTable.Rows[0][attributeValue.AttributeName];
                    outValues.Add(attributeValue);
                }
            }
        }

        private IEnumerable<Contracts.DataContracts.AttributeValue> GetAttributeValues(Contracts.DataContracts.PrefillObjectMultiValueRequest request)
        {
            update4u.SPS.DataLayer.ObjectRequest wizard = new update4u.SPS.DataLayer.ObjectRequest(
                Contracts.ClassAndTypeIDs.PDRContentWidgetTypeWizard,
                request.WidgetID);
            // The wizard configuration is loaded with security checks turned off.
            wizard.IsSecured = update4u.SPS.DataLayer.Security.IsSecured.NotSecured;
            wizard.Load();
            // UpdateMultiple reads this same table, so prefill and update use one attribute
            // configuration.
            return this.ToAttributeValues(wizard.SpsObject.ObjectDataSet.Tables["CYVETIXWizardChangeObjectValueClassAttribute"]);
        }

        private update4u.SPS.DataLayer.SPSObject GetWizard(Guid actionObjectID)
        {
            // Reads the action's Widget reference to get the wizard's object ID.
            var actionRows = this.dbProvider.GetUnsecureData(
                "PDRActionClassBase",
                "Widget.[Expression-ObjectID] as WidgetID",
                $"[Expression-ObjectID] = '{actionObjectID}'");

            // An action without a matching row stops the update before any object is touched.
            if (actionRows.Rows.Count == 0)
            {
                throw new Exception("Could not find widget for this action");
            }

            var widgetId = actionRows.Rows[0].Field<Guid>("WidgetID");
            var wizard = new update4u.SPS.DataLayer.ObjectRequest(
                Contracts.ClassAndTypeIDs.PDRContentWidgetTypeWizard,
                widgetId);

            wizard.IsSecured = update4u.SPS.DataLayer.Security.IsSecured.NotSecured;

            wizard.Load();
            return wizard.SpsObject;
        }

        public void UpdateMultiple(object request, Guid actionObjectID)
        {
            // The request may be any object; it is converted to JSON. "ObjectReferences" lists
            // targets as {EntityName, ID}, and the other top-level properties are keyed by each
            // attribute's Name.
            var parsedRequest = JObject.FromObject(request);
            List<Contracts.DataContracts.ObjectReference> ObjectReferences = new List<Contracts.DataContracts.ObjectReference>();

            // The wizard is loaded before the reference check so its Name can be logged when the
            // check fails.
            var wizard = this.GetWizard(actionObjectID);
            if (parsedRequest["ObjectReferences"] == null)
            {
                this.logger.Error("ObjectReference is null, the wizard " +
                    wizard["PDRContentWidgetClassBase"].Field<string>("Name") + " wizard has to be re-enabled for ChangeObjectValue to work with the latest version.");
                throw new PandoraException("This ChangeObjectValue wizard has to be re-enabled after update. Consult your administrator or see the migration guide.");
            }
            foreach (var reference in parsedRequest["ObjectReferences"])
            {
                var referenceObject = (JObject)reference;
                Contracts.DataContracts.ObjectReference ownReference = new Contracts.DataContracts.ObjectReference();
                ownReference.EntityName = (string)referenceObject["EntityName"];
                // A missing or malformed ID makes Guid.Parse throw before any object is changed.
                ownReference.ID = Guid.Parse((string)referenceObject["ID"]);
                ObjectReferences.Add(ownReference);
            }

            var attributeTable = wizard.ObjectDataSet.Tables["CYVETIXWizardChangeObjectValueClassAttribute"];
            var attributeValues = this.ToAttributeValues(attributeTable);
            // iterate over all references
            foreach (var objectReference in ObjectReferences)
            {
                // Each referenced object is loaded by the type ID resolved from its entity name.
                var objectToChange = update4u.SPS.DataLayer.ObjectBroker.GetObject(
                    update4u.SPS.DataLayer.SPSDataEngineSchemaReader.TypeGetIDFromName(objectReference.EntityName),
                    objectReference.ID);

                // go over all attributes grouped by their class
                foreach (var attributeValueInClass in attributeValues.GroupBy(g => g.ClassName))
                {
                    var className = attributeValueInClass.Key;

                    // get cardinality
                    var cardinality = update4u.SPS.DataLayer.SPSDataEngineSchemaReader.ClassCardinalityUsedInType(className, objectReference.EntityName);
                    // A class not used by this entity type is logged and skipped; the object's
                    // other classes are still written.
                    if (cardinality == update4u.SPS.DataLayer.Schema.Cardinality.NotDefined)
                    {
                        this.logger.Error("cardinality check success, notdefined");
                        continue;
                    }
                    // if certain cardinality write into multi-value / over-the-air fragment
                    else if (cardinality == update4u.SPS.DataLayer.Schema.Cardinality.Fragment_OverTheAir ||
                        cardinality == update4u.SPS.DataLayer.Schema.Cardinality.Fragment_Synchron)
                    {
                        // For multi-value fragment classes a new fragment row is added each time,
                        // so repeated updates append rows rather than overwrite one.
                        var newFragment = objectToChange.CreateFragment(className);
                        FillFragmentValues(newFragment, parsedRequest, attributeValueInClass);
                        objectToChange.AddFragment(className, newFragment);
                    }
                    // if anything else write into existing fragment
                    else
                    {
                        // For other cardinalities the object's existing fragment row for the class
                        // is changed in place.
                        var existingFragment = objectToChange[attributeValueInClass.Key];
                        FillFragmentValues(existingFragment, parsedRequest, attributeValueInClass);
                    }
                }

                // save everything
                objectToChange.Update();
            }
        }

        /// <summary>
        /// Writes request values into one fragment row for the attributes of one class group;
        /// config.Key is that class name and is used only in the error message.
        /// </summary>
        private static void FillFragmentValues(DataRow fragment, JObject requestObject, IGrouping<string, Contracts.DataContracts.AttributeValue> config)
        {
            // go over all given parameters
            foreach (Contracts.DataContracts.AttributeValue attributeValue in config)
            {
                // A missing column throws partway through, after earlier attributes of the group
                // were already written to the row.
                if (!fragment.Table.Columns.Contains(attributeValue.AttributeName))
                {
                    throw new Exception("The class '" + config.Key + "' does not contain the attribute '" + attributeValue.AttributeName + "'");
                }
                var typeOfAttribute = fragment.Table.Columns[attributeValue.AttributeName].DataType;
                // The lookup uses the attribute's Name, not its AttributeName column. A missing
                // property yields null, and a JSON null yields a JValue whose Value is null, which
                // is unwrapped below.
                object value = requestObject[attributeValue.Name];
                if (value?.GetType() == typeof(JValue))
                {
                    value = ((JValue)value).Value;
                }
                // no value given
                if (value == null)
                {
                    // Without UpdateNull a missing value leaves the column unchanged; with it, the
                    // column is cleared to DBNull.
                    if (!attributeValue.UpdateNull)
                    {
                        continue;
                    }
                    value = DBNull.Value;
                } // if string given and guid expected, try parsing the guid
                else if (value.GetType() == typeof(string) && typeOfAttribute == typeof(Guid))
                {
                    // Only string-to-Guid is converted; every other value is assigned as unwrapped
                    // and left to the DataRow's column type.
                    value = Guid.Parse((string)value);
                }

                // set the value in the fragment
                fragment[attributeValue.AttributeName] = value;
            }
        }

        /// <summary>
        /// Applies the same rules as FillFragmentValues to the first table of an SPSFragment, but
        /// only decides and returns the value without writing it. It returns false only when the
        /// value is missing and UpdateNull is off.
        /// </summary>
        internal bool ShouldUpdateFragmentWithValue(
                update4u.SPS.DataLayer.SPSFragment fragment,
                string className,
                Contracts.DataContracts.AttributeValue attributeValue,
                JObject requestObject,
                out object value)
        {
            // The out parameter is set first because the method may throw on the next check.
            value = null;
            if (!fragment.FragmentDataSet.Tables[0].Columns.Contains(attributeValue.AttributeName))
            {
                throw new Exception("The class '" + className + "' does not contain the attribute '" + attributeValue.AttributeName + "'");
            }
            var typeOfAttribute = fragment.FragmentDataSet.Tables[0].Columns[attributeValue.AttributeName].DataType;
            value = requestObject[attributeValue.Name];
            if (value?.GetType() == typeof(JValue))
            {
                value = ((JValue)value).Value;
            }

            // A null value returns false unless UpdateNull is set, in which case it becomes
            // DBNull. A string for a Guid column is parsed, and any other value passes through
            // unchanged.
            switch (value)
            {
                case null when !attributeValue.UpdateNull:
                    return false;
                case null:
                    value = DBNull.Value;
                    break;
                case string val when typeOfAttribute == typeof(Guid):
                    value = Guid.Parse(val);
                    break;
            }
            return true;
        }
    }
}
