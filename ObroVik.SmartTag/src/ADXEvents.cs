using System;

namespace ObroVik.SmartTag{
/// <summary>
/// Handles RecognizerInitialize: the smart tag library was connected to the application named.
/// </summary>
public delegate void ADXSmartTagInitialize_EventHandler(object sender, string applicationName);

/// <summary>
/// Handles OnError. Setting Handled keeps the error dialog away.
/// </summary>
public delegate void ADXError_EventHandler(ADXErrorEventArgs e);

public class ADXErrorEventArgs : EventArgs
{
	public ADXErrorEventArgs(Exception exception)
	{
		this.Exception = exception;
	}

	public Exception Exception { get; private set; }

	public bool Handled { get; set; }
}

/// <summary>
/// An exception raised by the smart tag's own code rather than by this library; the original is
/// its inner exception.
/// </summary>
public class ADXExternalException : Exception
{
	public ADXExternalException(string message, Exception inner) : base(message, inner)
	{
	}

	public static ADXExternalException Wrap(Exception e)
	{
		return new ADXExternalException(e.Message, e);
	}
}
}
