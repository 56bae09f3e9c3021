/*
 * Declares eight internal exception types, each derived from ApplicationException and named for
 * one area of work: reading, writing, validation, conversion, calculation, setup, observations and
 * processing. Every type has the same three constructors, with no arguments, with a message, or
 * with a message and an inner exception. Each constructor passes its arguments straight to the
 * base class and adds no state of its own, so callers can tell these failures apart only by their
 * type.
 */
using System;

internal class ReadException : ApplicationException
{
	/// <summary>
	/// The parameterless form leaves the message to the base class default.
	/// </summary>
	internal ReadException()
	{
	}
	internal ReadException(string message) : base(message)
	{
	}
	/// <summary>
	/// The inner exception is handed to the base class, so a lower-level failure can be wrapped
	/// without losing its cause or stack trace.
	/// </summary>
	internal ReadException(string message, Exception inner) : base(message, inner)
	{
	}
}

internal class WriteException : ApplicationException
{
	internal WriteException()
	{
	}
	internal WriteException(string message) : base(message)
	{
	}
	internal WriteException(string message, Exception inner) : base(message, inner)
	{
	}
}

internal class ValidationException : ApplicationException
{
	internal ValidationException()
	{
	}
	internal ValidationException(string message) : base(message)
	{
	}
	internal ValidationException(string message, Exception inner) : base(message, inner)
	{
	}
}

internal class ConversionException : ApplicationException
{
	internal ConversionException()
	{
	}
	internal ConversionException(string message) : base(message)
	{
	}
	internal ConversionException(string message, Exception inner) : base(message, inner)
	{
	}
}

internal class CalculationException : ApplicationException
{
	internal CalculationException()
	{
	}
	internal CalculationException(string message) : base(message)
	{
	}
	internal CalculationException(string message, Exception inner) : base(message, inner)
	{
	}
}

internal class SetupException : ApplicationException
{
	internal SetupException()
	{
	}
	internal SetupException(string message) : base(message)
	{
	}
	internal SetupException(string message, Exception inner) : base(message, inner)
	{
	}
}

internal class ObservationException : ApplicationException
{
	internal ObservationException()
	{
	}
	internal ObservationException(string message) : base(message)
	{
	}
	internal ObservationException(string message, Exception inner) : base(message, inner)
	{
	}
}

internal class ProcessingException : ApplicationException
{
	internal ProcessingException()
	{
	}
	internal ProcessingException(string message) : base(message)
	{
	}
	internal ProcessingException(string message, Exception inner) : base(message, inner)
	{
	}
}
