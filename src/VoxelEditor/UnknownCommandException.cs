/*
 * An exception that carries only a message, which it passes unchanged to the base Exception.
 */
using System;

namespace VoxelEditor
{
	public class UnknownCommandException : Exception
	{
		public UnknownCommandException (string message) : base(message)
		{
		}
	}
}
