// Stand-in for Blazorise's autocomplete filters: how typed text matches an item's text.
namespace Blazorise.Components;

public enum AutocompleteFilter { StartsWith, Contains }
