/*
 * Declares a builder that sets up a wizard's layout from its ID, an update endpoint and a prefill
 * endpoint.
 */
using System;

namespace CYVETIX.ChangeObjectValue.Contracts.ServiceContracts
{
    public interface IWizardLayoutBuilder
    {
        void BuildLayout(Guid wizard, string updateEndpoint, string prefillEndpoint);
    }
}
