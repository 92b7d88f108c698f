/*
 * Defines the application's exception type. It can carry an integer error code, or a message with
 * an optional inner exception, copied into its own read-only properties.
 */
using System;


public class MimiException:ApplicationException
{
    #region constructors



    public MimiException() {}

    /// <summary>
    /// Code-only construction leaves the message at the base default and ExMessage null.
    /// </summary>
    public MimiException(int code):this()
    {
        errorCode = code;
    }
    public MimiException(string message) : base(message)
    {
        this.ExMessage = message;

    }
    public MimiException(string message, Exception inner)
        : base(message, inner)
    {
        this.ExMessage = message;
        this.InnerEx = inner;
    }

    #endregion






    #region Properties

    public int errorCode { get; private set; }

    public string ExMessage { get; private set; }

    public Exception InnerEx { get; private set; }

    #endregion


    #region methods

    public virtual void WriteLog()
    {

    }

    #endregion



    public override string Message
    {
        get
        {
            return base.Message;
        }
    }
}
