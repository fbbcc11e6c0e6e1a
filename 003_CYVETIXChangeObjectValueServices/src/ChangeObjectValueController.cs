/*
 * Exposes HTTP endpoints under one route prefix for a wizard action that changes values on several
 * objects. Configuring a wizard passes the route names of the update and prefill endpoints to the
 * layout builder. The update endpoint checks licensing, reads a JSON list of GUIDs from the
 * mx-action header, and hands the body and the first GUID to the multi-value service. Prefill asks
 * the same service for attribute values.
 */
using CYVETIX.ChangeObjectValue.Contracts.DataContracts;
using CYVETIX.ChangeObjectValue.Contracts.ServiceContracts;
using Matrix42.Common;
using Matrix42.Hosting.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using update4u.SPS.Licensing;

namespace CYVETIX.ChangeObjectValue.Services
{
    [RoutePrefix("api/CYVETIX/ChangeObjectValue")]
    public class ChangeObjectValueController : ApiController
    {
        private readonly IWizardLayoutBuilder wizardLayoutBuilder;
        private readonly IMultiValueService multiValueService;

        public ChangeObjectValueController(IWizardLayoutBuilder wizardLayoutBuilder, IMultiValueService multiValueService, IDependencyResolver resolver)
        {
            this.wizardLayoutBuilder = wizardLayoutBuilder;
            this.multiValueService = multiValueService;
        }

        [HttpPost]
        [Route("ConfigureChangeObjectValue")]
        public void ConfigureChangeObjectValue(Guid wizardID)
        {
            // These two strings match the Route names of the update and prefill endpoints in this
            // controller.
            wizardLayoutBuilder.BuildLayout(wizardID, "UpdateObjectMultiValue", "PrefillObjectMultiValue");
        }

        [HttpPost]
        [Route("UpdateObjectMultiValue")]
        public void UpdateObjectMultiValue([FromBody] object request)
        {
            // Licensing is checked before the header is read, so an unlicensed call fails whatever
            // its header holds.
            if (!IsLicensed())
                throw new PandoraException("There is no valid activation key for CYVETIX.ChangeObjectValue. Please contact Matrix42.");

            if (!Request.Headers.TryGetValues("mx-action", out IEnumerable<string> values))
                throw new ArgumentNullException("The mx-action header is required.");
            // A header that is present but has no values gives null here.
            var rawJson = values?.FirstOrDefault();
            if (rawJson == null)
                throw new ArgumentNullException("The mx-action header may not be empty.");
            // The header must be a JSON array of GUIDs, action object ID first, then the selected
            // object IDs.
            var parameters = JsonConvert.DeserializeObject<List<Guid>>(rawJson);
            // A list holding only the action ID has a count of 1 and is rejected.
            if (parameters.Count < 2)
                throw new Exception("The mx-action header must have an action object ID, and at least one selected object Id.");
            // Only the first GUID, the action object ID, is passed on.
            multiValueService.UpdateMultiple(request, parameters.First());
        }

        [HttpPost]
        [Route("IsLicensed")]
        public bool IsLicensed()
        {
            // Returns true as soon as any one key is licensed, and false only when none is.
            return Provider.Instance.IsLicensed("M42CDEV6ActionChangeObjectStatusEval30")
                || Provider.Instance.IsLicensed("M42CDEV6ActionChangeObjectStatus")
                || Provider.Instance.IsLicensed("M42CDEV6ActionChangeObjectValueEval30")
                || Provider.Instance.IsLicensed("M42CDEV6ActionChangeObjectValue")
                || Provider.Instance.IsLicensed("M42CDEV6ActionChangeObjectValueExtendedEval30")
                || Provider.Instance.IsLicensed("M42CDEV6ActionChangeObjectValueExtended")
                || Provider.Instance.IsLicensed("M42PSO6Spirit42")
                || Provider.Instance.IsLicensed("M42PSO6Spirit42Eval30");
        }

        [Route("PrefillObjectMultiValue")]
        public AttributeValue[] PrefillObjectMultiValue([FromBody] PrefillObjectMultiValueRequest request)
        {
            return multiValueService.GetPrefillData(request);
        }

    }
}
