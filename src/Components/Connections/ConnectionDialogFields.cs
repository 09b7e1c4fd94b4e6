using Jalronor.Sdk.Tunnels.Ssh;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>
/// The names the connection dialog keys its fields by; SSH and TLS fields carry a prefix of their own.
/// </summary>
public static class ConnectionDialogFields
{
   public const string Name = "name";
   public const string Folder = "folder";

   const string SshPrefix = "ssh-";
   const string TlsPrefix = "tls-";

   /// <summary>
   /// The enum value's name follows the prefix, so SSH and TLS fields of the same name never share
   /// a key.
   /// </summary>
   public static string Of(SshTunnelField field) => SshPrefix + field;
   public static string Of(TlsField field) => TlsPrefix + field;
}
