/*
 * An exception that only passes its message to the base Exception.
 */
using System;

public class SaveFileVersionException : Exception
{
	public SaveFileVersionException(string message) : base(message)
	{
	}
}
