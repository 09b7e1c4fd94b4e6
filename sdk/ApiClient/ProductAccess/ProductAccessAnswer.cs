namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The answer to a request the server may refuse; the reading is there either way.</summary>
public sealed record ProductAccessAnswer(ProductRefusal? Refusal, string? Detail, ProductAccessReading Reading);

/// <summary>Why the server refused a request.</summary>
public enum ProductRefusal
{
    /// <summary>The server could not be reached.</summary>
    Unreachable,

    /// <summary>The e-mail and password match no account.</summary>
    InvalidCredential,

    /// <summary>Any other refusal; the answer's detail words it, where the server gave one.</summary>
    Refused,
}
