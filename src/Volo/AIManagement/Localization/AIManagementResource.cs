/*
 * Marker type that names the module's localization resource.
 */
namespace Volo.AIManagement.Localization;

public class AIManagementResource
{
}
