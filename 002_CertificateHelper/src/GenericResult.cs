/*
 * Carries a success flag and optional error text through data-contract serialization, and a
 * generic subclass adds a payload. The constructor chosen sets the flag: a string or exception
 * gives failure, a T gives success, and a copy takes both fields. ValidResult hands callers the
 * payload, or throws with the stored error.
 */
using System;
using System.Runtime.Serialization;

namespace CertificateHelper;

[DataContract(Namespace = "TELTATRA.BusinessCore.MessageData")]
public class GenericResult
{
        #region Constructor

    public GenericResult()
    {
    }


    public GenericResult(bool succeeded)
    {
        Succeeded = succeeded;
    }


    /// <summary>
    /// A null exception still gives a failed result, but with a null Error, which
    /// EmitDefaultValue=false then omits from serialized output.
    /// </summary>
    public GenericResult(Exception exception) : this((exception != null) ? exception.ToString() : null)
    {
    }


    public GenericResult(string error)
    {
        Succeeded = false;
        Error = error;
    }


    public GenericResult(GenericResult result)
    {
        Succeeded = result.Succeeded;
        Error = result.Error;
    }

        #endregion

        #region Public Properties

    [DataMember(Order = 1)] public virtual bool Succeeded { get; set; }

    [DataMember(Order = 2, EmitDefaultValue = false)]
    public virtual string Error { get; set; }

        #endregion
} // GenericResult


[DataContract(Namespace = "TELTATRA.BusinessCore.MessageData")]
public class GenericResult<T> : GenericResult
{
        #region Constructor

    public GenericResult()
    {
    }


    /// <summary>
    /// Copies only the flag and the error, so wrapping another GenericResult&lt;X&gt; into this
    /// type drops its Result.
    /// </summary>
    public GenericResult(GenericResult result) : base(result)
    {
    }


    public GenericResult(Exception exception) : base(exception)
    {
    }


    /// <summary>
    /// The base constructor sets Succeeded to false and this line overwrites it; (false,
    /// "Encryption Error") stays a failure that keeps its message.
    /// </summary>
    public GenericResult(bool succeeded, string error) : base(error)
    {
        Succeeded = succeeded;
    }


    /// <summary>
    /// Even a null or default T counts as success.
    /// </summary>
    public GenericResult(T result)
    {
        Succeeded = true;
        Result = result;
    }

        #endregion

        #region Public Properties

    /// <summary>
    /// These overrides only forward to the base properties, so the values are stored in the base
    /// class.
    /// </summary>
    [DataMember(Order = 1)]
    public override bool Succeeded
    {
        get => base.Succeeded;
        set => base.Succeeded = value;
    }


    [DataMember(Order = 2, EmitDefaultValue = false)]
    public override string Error
    {
        get => base.Error;
        set => base.Error = value;
    }


    [DataMember(Order = 3)] public T Result { get; set; }


    /// <summary>
    /// Left out of serialization. It throws a plain Exception carrying Error, possibly null, when
    /// Succeeded is false; otherwise it returns Result, which may still be default(T).
    /// </summary>
    [IgnoreDataMember]
    public T ValidResult
    {
        get
        {
            if (!Succeeded)
            {
                throw new Exception(Error);
            } // if

            return Result;
        }
    }

        #endregion
} // GenericResult<T>
