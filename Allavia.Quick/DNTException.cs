/*
 * Defines an exception type that adds nothing beyond the base Exception constructors.
 */
using System;

namespace Allavia.Quick
{
	public class DNTException : Exception
	{
		public DNTException() : base() { }

		public DNTException(string msg) : base(msg) { }
	}
}
