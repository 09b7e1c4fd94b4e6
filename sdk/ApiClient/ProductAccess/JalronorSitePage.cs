namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The pages of the account site the product opens in the browser.</summary>
public enum JalronorSitePage
{
    SignUp,
    ForgotPassword,
    Pricing,
    Subscription,
    Account,
}
