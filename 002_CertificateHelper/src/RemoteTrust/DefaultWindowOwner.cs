namespace CertificateHelper.RemoteTrust;

/// <summary>
/// The owner type of a RemoteCertificateTest caller that has no window.
/// </summary>
public class DefaultWindowOwner
{
} // DefaultWindowOwner
