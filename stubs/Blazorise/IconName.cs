// Stand-in for Blazorise's icon names: each maps to the Font Awesome class of that icon.
namespace Blazorise;

public enum IconName
{
    Add, Share, Check, CheckCircle, Times, TimesCircle, Wrench, InfoCircle, ChevronUp, ChevronDown,
    Eye, EyeSlash, Copy, Lock, Unlock, ArrowLeft, Settings, Poll, SyncAlt, FileUpload, Search, Edit, Gear, DatabaseEdit,
    AppleActivity, Braces, Database, Plugins, Close, Delete, Pencil, Info, Sync, Play, Refresh
}

public static class IconNames
{
    /// <summary>The CSS class of an icon given as an IconName, or the class string itself.</summary>
    public static string Class(object? name) => name switch
    {
        IconName.Add => "fa fa-plus",
        IconName.Share => "fa fa-share-alt",
        IconName.Check => "fa fa-check",
        IconName.CheckCircle => "fa fa-check-circle",
        IconName.Times => "fa fa-times",
        IconName.TimesCircle => "fa fa-times-circle",
        IconName.Wrench => "fa fa-wrench",
        IconName.InfoCircle => "fa fa-info-circle",
        IconName.ChevronUp => "fa fa-chevron-up",
        IconName.ChevronDown => "fa fa-chevron-down",
        IconName.Eye => "fa fa-eye",
        IconName.EyeSlash => "fa fa-eye-slash",
        IconName.Copy => "fa fa-copy",
        IconName.Lock => "fa fa-lock",
        IconName.Unlock => "fa fa-unlock",
        IconName.ArrowLeft => "fa fa-arrow-left",
        IconName.Settings => "fa fa-cog",
        IconName.Poll => "fa fa-poll",
        IconName.SyncAlt => "fa fa-sync-alt",
        IconName.FileUpload => "fa fa-file-upload",
        IconName.Search => "fa fa-search",
        IconName.Edit => "fa fa-edit",
        IconName.Gear => "fa fa-cog",
        IconName.DatabaseEdit => "fa fa-database",
        IconName.AppleActivity => "fa fa-heartbeat",
        IconName.Braces => "fa fa-code",
        IconName.Database => "fa fa-database",
        IconName.Plugins => "fa fa-plug",
        IconName.Close => "fa fa-times",
        IconName.Delete => "fa fa-trash",
        IconName.Pencil => "fa fa-pencil-alt",
        IconName.Info => "fa fa-info",
        IconName.Sync => "fa fa-sync",
        IconName.Play => "fa fa-play",
        IconName.Refresh => "fa fa-sync",
        _ => name?.ToString() ?? string.Empty
    };
}
