// Stand-in for Prism's Prism.Regions.NavigationParameters, written from the callers in 014 and 026:
// the key/value list a navigation hands to the target's INavigationAware members.
using Prism.Common;

namespace Prism.Regions;

public class NavigationParameters : ParametersBase
{
}
