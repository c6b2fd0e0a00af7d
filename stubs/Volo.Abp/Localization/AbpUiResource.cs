// Stand-in: the framework's shared UI texts, a base resource of the module's texts.
namespace Localization.Resources.AbpUi;

public class AbpUiResource
{
}
