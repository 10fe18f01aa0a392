namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    /// <summary>
    /// A country: its three-letter code and its English display name.
    /// </summary>
    public record LocalCultureData(string Code, string Name);
}
