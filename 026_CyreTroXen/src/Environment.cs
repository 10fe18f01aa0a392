using System;
using System.IO;
using System.Reflection;

namespace CyreTro.Xen
{
    public enum EPlatform
    {
        Android
    }

    [Flags]
    public enum EReleaseQuality
    {
        Development = 0,
        Stable1 = 1,
        Stable2 = 2
    }

    /// <summary>
    /// Version, product, company and release quality (the build configuration's name) of an assembly.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly aAssembly)
        {
            Version = aAssembly.GetName().Version;
            Product = aAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? aAssembly.GetName().Name;
            Company = aAssembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
            EReleaseQuality quality;
            Enum.TryParse(aAssembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration, true, out quality);
            ReleaseQuality = quality;
        }

        public Version Version { get; private set; }
        public string Product { get; private set; }
        public string Company { get; private set; }
        public EReleaseQuality ReleaseQuality { get; private set; }
    }

    /// <summary>
    /// Where the app lives (AppPath) and where it keeps its user data: the local application data
    /// folder under company and product.
    /// </summary>
    public class Environment
    {
        public Environment(AssemblyInfo aAssemblyInfo, EPlatform aPlatform)
        {
            AppPath = AppContext.BaseDirectory;
            UserDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), aAssemblyInfo.Company, aAssemblyInfo.Product);
        }

        public string AppPath { get; private set; }
        public string UserDataPath { get; private set; }
    }
}
