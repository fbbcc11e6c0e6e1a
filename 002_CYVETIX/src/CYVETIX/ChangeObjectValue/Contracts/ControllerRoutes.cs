/*
 * Holds the base route string for the change-object-value API controller.
 */
namespace CYVETIX.ChangeObjectValue.Contracts
{
    public static class ControllerRoutes
    {
        public const string ChangeObjectValueController = "api/CYVETIX/ChangeObjectValue";
    }
}
