/*
 * Describes a certificate for data-contract serialization, where the DataMember orders fix field
 * sequence; ExpireDate travels as text rather than as a date, and two flags mark trust and
 * locality.
 */
using System.Runtime.Serialization;

namespace CertificateHelper;

[DataContract]
public class CertificateInformation
{
        #region Public Properties

    [DataMember(Order = 1)] public string Name { get; set; }

    [DataMember(Order = 2)] public string Thumbprint { get; set; }

    [DataMember(Order = 3)] public string ExpireDate { get; set; }

    [DataMember(Order = 4)] public bool IsTrusted { get; set; }

    [DataMember(Order = 5)] public bool IsLocal { get; set; }

        #endregion
} // CertificateInformation
