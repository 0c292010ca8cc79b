/*
 * Exception carrying only a message, raised for fiscalization failures.
 */
using System;

namespace Plugin.Ixtano.App.Exceptions;

public class FiscalizationException : Exception
{
	public FiscalizationException(string message)
		: base(message)
	{
	}
}
