/*
 * Exception whose message string.Format builds from a format and its arguments.
 */
using System;

public class CommonException : Exception
{
    public CommonException(string format, params object[] args)
        : base(string.Format(format, args))
    {
    }
}
