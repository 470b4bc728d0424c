using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
  private static ResourceManager resourceManager;
  private static CultureInfo culture;

  internal static ResourceManager GetResourceManager()
  {
    if (ResourceStrings.resourceManager == null)
      ResourceStrings.resourceManager = new ResourceManager(RuntimeGuard.dpy(2051051858), typeof (ResourceStrings).Assembly);
    return ResourceStrings.resourceManager;
  }

  internal static CultureInfo GetCulture()
  {
    return ResourceStrings.culture;
  }

  internal static void SetCulture(CultureInfo value)
  {
    ResourceStrings.culture = value;
  }
}
