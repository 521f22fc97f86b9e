/*
 * Builds common .NET exceptions with uniform messages and returns them for the caller to throw.
 * Every overload takes the parameter name first and maps it to the argument order each exception
 * constructor expects, while the shorter overloads format a message and pass it on to the general
 * one.
 */
using System;
using System.IO;
namespace FtpCtrl.Internal;
public static class ExFactory
{
    /// <summary>
    /// ArgumentException takes the message before the parameter name, the reverse of this method's
    /// order.
    /// </summary>
    public static ArgumentException Argument(string paramName, string msg)
        => new ArgumentException(msg, paramName);
    public static ArgumentNullException ArgumentNull(string paramName, string msg)
        => new ArgumentNullException(paramName, msg);
    /// <summary>
    /// A Type interpolates as its full name, so typeof(string) gives "The provided System.String is
    /// null."
    /// </summary>
    public static ArgumentNullException ArgumentNull(string paramName, Type paramType)
        => ArgumentNull(paramName, $"The provided {paramType} is null.");
    /// <summary>
    /// Empty input also yields an ArgumentNullException; only the message differs.
    /// </summary>
    public static ArgumentNullException ArgumentNullOrEmpty(string paramName, Type paramType)
        => ArgumentNull(paramName, $"The provided {paramType} is null or empty.");
    public static ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, string msg)
        => new ArgumentOutOfRangeException(paramName, msg);
    /// <summary>
    /// The value is turned into text and handed to the string overload, so 70000 with range
    /// "0-65535" gives "The provided value (70000) is out of range, the allowed range is 0-65535."
    /// </summary>
    public static ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, long paramValue, string allowedRange)
        => ArgumentOutOfRange(paramName, $"{paramValue}", allowedRange);
    public static ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, string paramValue, string allowedRange)
        => ArgumentOutOfRange(paramName, $"The provided value ({paramValue}) is out of range, the allowed range is {allowedRange}.");
    public static FileNotFoundException FileNotFound(string filePath, string msg)
        => new FileNotFoundException(msg, filePath);
    public static FileNotFoundException FileNotFound(string filePath)
        => FileNotFound(filePath, "The provided file couldn't be found.");
    public static FormatException Format(string msg)
        => new FormatException(msg);
    /// <summary>
    /// paramName appears only in the message; this exception type has no parameter name property.
    /// </summary>
    public static IndexOutOfRangeException IndexOutOfRange(string paramName)
        => new IndexOutOfRangeException("The provided " + paramName + " is out of range.");
    public static InvalidOperationException InvalidOperation(string msg)
        => new InvalidOperationException(msg);
    public static IOException IO(string msg)
        => new IOException(msg);
    public static NotImplementedException NotImplemented(string msg)
        => new NotImplementedException(msg);
    /// <summary>
    /// Names the type that lacks the feature in the message.
    /// </summary>
    public static NotImplementedException NotImplementedFeature(Type objectType)
        => NotImplemented($"This feature is currently not implemented by {objectType}.");
    public static NotSupportedException NotSupported(string msg)
        => new NotSupportedException(msg);
    public static NotSupportedException NotSupportedRead(string paramName, Type paramType)
    {
        // A null or empty paramName leaves out the parenthesised name, giving for example "The
        // System.IO.Stream doesn't support reading."
        if (String.IsNullOrEmpty(paramName))
        {
            return NotSupported($"The {paramType} doesn't support reading.");
        }
        else
        {
            return NotSupported($"The {paramType} ({paramName}) doesn't support reading.");
        }
    }
    public static NotSupportedException NotSupportedSeek(string paramName, Type paramType)
    {
        if (String.IsNullOrEmpty(paramName))
        {
            return NotSupported($"The {paramType} doesn't support seeking.");
        }
        else
        {
            return NotSupported($"The {paramType} ({paramName}) doesn't support seeking.");
        }
    }
    public static NotSupportedException NotSupportedWrite(string paramName, Type paramType)
    {
        if (String.IsNullOrEmpty(paramName))
        {
            return NotSupported($"The {paramType} doesn't support writing.");
        }
        else
        {
            return NotSupported($"The {paramType} ({paramName}) doesn't support writing.");
        }
    }
    public static NullReferenceException NullReference(string msg)
        => new NullReferenceException(msg);
}
