// Stand-in for the framework's navigation: menu contributors fill a named menu; the menu manager
// leaves out items whose permissions the user lacks (a hidden item takes its children with it) and
// groups without a URL that are left empty.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Volo.Abp.Authorization.Permissions;

namespace Volo.Abp.UI.Navigation;

public class AbpNavigationOptions
{
    public List<IMenuContributor> MenuContributors { get; } = new();
}

public interface IMenuContributor
{
    Task ConfigureMenuAsync(MenuConfigurationContext context);
}

public static class StandardMenus
{
    public const string Main = "Main";
}

public class MenuConfigurationContext
{
    public MenuConfigurationContext(ApplicationMenu menu, IServiceProvider serviceProvider)
    {
        Menu = menu;
        ServiceProvider = serviceProvider;
    }

    public ApplicationMenu Menu { get; }

    public IServiceProvider ServiceProvider { get; }

    public IStringLocalizer GetLocalizer<TResource>() =>
        ServiceProvider.GetRequiredService<IStringLocalizerFactory>().Create(typeof(TResource));
}

public interface IHasMenuItems
{
    List<ApplicationMenuItem> Items { get; }
}

public class ApplicationMenu : IHasMenuItems
{
    public ApplicationMenu(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public List<ApplicationMenuItem> Items { get; } = new();

    public ApplicationMenu AddItem(ApplicationMenuItem item)
    {
        Items.Add(item);
        return this;
    }
}

public class ApplicationMenuItem : IHasMenuItems
{
    public ApplicationMenuItem(string name, string displayName, string? url = null, string? icon = null)
    {
        Name = name;
        DisplayName = displayName;
        Url = url;
        Icon = icon;
    }

    public string Name { get; }

    public string DisplayName { get; }

    public string? Url { get; }

    public string? Icon { get; }

    public List<ApplicationMenuItem> Items { get; } = new();

    public List<string> RequiredPermissionNames { get; } = new();

    public ApplicationMenuItem AddItem(ApplicationMenuItem item)
    {
        Items.Add(item);
        return this;
    }
}

public static class ApplicationMenuExtensions
{
    public const string AdministrationName = "Administration";

    public static ApplicationMenuItem GetAdministration(this ApplicationMenu menu)
    {
        var administration = menu.Items.FirstOrDefault(i => i.Name == AdministrationName);
        if (administration == null)
        {
            // This stub uses a fixed English name, whereas ABP localizes the Administration item
            // from its shared UI texts.
            administration = new ApplicationMenuItem(AdministrationName, "Administration", icon: "fa fa-wrench");
            menu.AddItem(administration);
        }

        return administration;
    }
}

public interface IMenuManager
{
    Task<ApplicationMenu> GetAsync(string name);
}

public class MenuManager : IMenuManager
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IPermissionChecker _permissionChecker;
    private readonly AbpNavigationOptions _options;

    public MenuManager(IServiceProvider serviceProvider, IPermissionChecker permissionChecker, IOptions<AbpNavigationOptions> options)
    {
        _serviceProvider = serviceProvider;
        _permissionChecker = permissionChecker;
        _options = options.Value;
    }

    public async Task<ApplicationMenu> GetAsync(string name)
    {
        var menu = new ApplicationMenu(name);
        var context = new MenuConfigurationContext(menu, _serviceProvider);
        foreach (var contributor in _options.MenuContributors)
        {
            await contributor.ConfigureMenuAsync(context);
        }

        await RemoveHiddenItemsAsync(menu);
        return menu;
    }

    private async Task RemoveHiddenItemsAsync(IHasMenuItems parent)
    {
        foreach (var item in parent.Items.ToList())
        {
            var granted = true;
            foreach (var permission in item.RequiredPermissionNames)
            {
                granted &= await _permissionChecker.IsGrantedAsync(permission);
            }

            if (granted)
            {
                await RemoveHiddenItemsAsync(item);
            }

            if (!granted || (string.IsNullOrEmpty(item.Url) && item.Items.Count == 0))
            {
                parent.Items.Remove(item);
            }
        }
    }
}
