namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>What a <see cref="TextField"/> takes.</summary>
public enum TextFieldType
{
    Text,
    Number,

    /// <summary>A secret: what is typed is not shown.</summary>
    Password,
}
