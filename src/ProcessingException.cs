using System;

/// <summary>
/// Raised by ServerClient when the server refuses a request for want of authorization.
/// </summary>
[Serializable]
public class ProcessingException : Exception
{
    public ProcessingException(string message) : base(message) { }
}
