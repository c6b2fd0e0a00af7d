// Stand-in for the framework's local storage service: string values in the browser's
// localStorage, through JS interop.
using Microsoft.JSInterop;

namespace Volo.Abp.AspNetCore.Components.Web;

public interface ILocalStorageService
{
    ValueTask<string> GetItemAsync(string key);

    ValueTask SetItemAsync(string key, string value);

    ValueTask RemoveItemAsync(string key);
}

public class LocalStorageService : ILocalStorageService
{
    private readonly IJSRuntime _jsRuntime;

    public LocalStorageService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public ValueTask<string> GetItemAsync(string key) => _jsRuntime.InvokeAsync<string>("localStorage.getItem", key);

    public ValueTask SetItemAsync(string key, string value) => _jsRuntime.InvokeVoidAsync("localStorage.setItem", key, value);

    public ValueTask RemoveItemAsync(string key) => _jsRuntime.InvokeVoidAsync("localStorage.removeItem", key);
}
