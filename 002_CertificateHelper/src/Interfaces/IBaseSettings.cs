/*
 * Declares reading a setting of type T by key, with a default to fall back on.
 */
namespace CertificateHelper.Interfaces;

public interface IBaseSettings
{
    T TryGetValue<T>(string key, T defaultValue);
} // IBaseSettings
