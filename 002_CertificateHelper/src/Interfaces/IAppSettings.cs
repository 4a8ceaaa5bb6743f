namespace CertificateHelper.Interfaces;

/// <summary>
/// The application's settings as they are handed on; nothing is read through this type itself.
/// </summary>
public interface IAppSettings
{
} // IAppSettings
