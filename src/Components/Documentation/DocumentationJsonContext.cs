using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(DocumentationAnswer))]
internal sealed partial class DocumentationJsonContext : JsonSerializerContext
{
}
