// Stand-in for the radio programming software's shared libraries (error logging, constants,
// custom exception), which are not part of this tree. Only the names that the radio-programming
// controller (src/Controller/Controller.cs, CCollection.cs, CCustomExceptionHandler.cs) uses.
using System;

namespace errorlogging
{
}

namespace constants
{
	public class CCPTags
	{
		/// <summary>Progress callback handed to the device operations; the value is a percentage.</summary>
		public delegate void SetProgressBar(int percent);
	}
}

namespace custom_exception
{
	public class CCustomException : Exception
	{
		public CCustomException()
		{
		}

		public CCustomException(uint errorId, string source, string location, string trace)
			: base(location)
		{
			ErrorId = errorId;
			Source = source;
			Trace = trace;
		}

		public uint ErrorId { get; }

		public string Trace { get; }
	}
}
