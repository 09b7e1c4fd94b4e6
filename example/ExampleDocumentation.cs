namespace Jalronor.Sdk.Desktop.Ui.Example;

/// <summary>The texts of the example's documentation, in ExampleDocumentation.resx.</summary>
public sealed class ExampleDocumentation;
