/*
 * Resolves fixed file locations for a client certificate, a server certificate and a trust store
 * under the machine-wide application data folder, and exposes the passwords for the two
 * certificates.
 */
namespace CalleLio.HttpService;

/// <summary>
/// 证书管理器
/// </summary>
public static class CertificateManager
{
    public const string Pwd = "<CLIENT_CERTIFICATE_PASSWORD>";
    public const string ServerPwd = "<SERVER_CERTIFICATE_PASSWORD>";

    /// <summary>
    /// Runs once before the path properties are first read, so all three paths stay fixed for the
    /// life of the process and are shared by every user on the machine.
    /// </summary>
    static CertificateManager()
    {
        // 获取系统通用数据目录
        var commonAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

        // 构建证书目录路径
        var certDirectory = Path.Combine(commonAppDataPath, "Velsatec", "security", "ssl", "certs");

        // 构建各种证书文件的完整路径
        ClientCertificatePath = Path.Combine(certDirectory, "pc-client.pfx");
        ServerCertificatePath = Path.Combine(certDirectory, "pc-server.pfx");
        TrustedCertificatePath = Path.Combine(certDirectory, "pc-truststore.pem");
    }

    public static string ClientCertificatePassword => Pwd;

    public static string ClientCertificatePath { get; }

    public static string ServerCertificatePassword => ServerPwd;

    public static string ServerCertificatePath { get; }

    public static string TrustedCertificatePath { get; }
}
