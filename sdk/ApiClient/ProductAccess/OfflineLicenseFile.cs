using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The file an offline key is handed over in.</summary>
public static class OfflineLicenseFile
{
    /// <summary>The licence file, as the open-file picker offers it.</summary>
    public static FileKind Kind { get; } = new("Licence file", [".lic"]);
}
