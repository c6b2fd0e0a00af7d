// Stand-in for Blazorise's shadows and icon styles that the module's markup names.
namespace Blazorise;

public enum Shadow { Default, None, Small, Large }

public enum IconStyle { Solid, Regular, Light }
