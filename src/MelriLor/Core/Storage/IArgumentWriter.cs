using System;

namespace MelriLor.Core.Storage
{
	/// <summary>
	/// Anything that writes the arguments of one journal command, one Value at a time.
	/// </summary>
	public interface IArgumentWriter
	{
		void WriteArgumentsToJournal(Action<Value> writer);
	}
}
