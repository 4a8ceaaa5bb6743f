// Stand-in for TELTATRA.BusinessCore's message data: the results and module information that
// travel between NavigationHelper and the navigation service.

using System;
using System.Collections;
using System.Runtime.Serialization;

namespace TELTATRA.BusinessCore.MessageData
{
    [DataContract]
    public class GenericResult
    {
        [DataMember(Order = 1)] public virtual bool Succeeded { get; set; }

        [DataMember(Order = 2)] public virtual string Error { get; set; }
    }

    /// <summary>
    /// The members are redeclared so that the derived contract carries them on the wire itself.
    /// </summary>
    [DataContract]
    public class GenericResult<T> : GenericResult
    {
        [DataMember(Order = 1)]
        public override bool Succeeded
        {
            get => base.Succeeded;
            set => base.Succeeded = value;
        }

        [DataMember(Order = 2)]
        public override string Error
        {
            get => base.Error;
            set => base.Error = value;
        }

        [DataMember(Order = 3)] public T Result { get; set; }

        /// <summary>
        /// Protocol buffers send an empty collection as nothing at all, so this flag tells the
        /// receiver that the result was an empty collection rather than none.
        /// </summary>
        [DataMember(Order = 4)]
        private bool IsResultEmpty
        {
            get => Result is ICollection { Count: 0 };
            set
            {
                if (value)
                    Result = Activator.CreateInstance<T>();
            }
        }
    }

    [DataContract]
    public class ModuleInformation
    {
        [DataMember(Order = 1)] public string Type { get; set; }

        [DataMember(Order = 2)] public string MachineName { get; set; }

        [DataMember(Order = 3)] public int Port { get; set; }

        [DataMember(Order = 4)] public string System { get; set; }
    }
}
