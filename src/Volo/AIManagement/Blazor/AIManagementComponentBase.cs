/*
 * Base for the module's components, tying their localization and object mapping to this module.
 */
using Volo.Abp.AspNetCore.Components;
using Volo.AIManagement.Localization;

namespace Volo.AIManagement.Blazor;

public abstract class AIManagementComponentBase : AbpComponentBase
{
    protected AIManagementComponentBase()
    {
        LocalizationResource = typeof(AIManagementResource);
        ObjectMapperContext = typeof(AIManagementBlazorModule);
    }
}
