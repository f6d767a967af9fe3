/*
 * Passes each array value to the journal's callback in index order; Journal then writes the
 * argument count as Values.Length plus two.
 */
using System;

namespace MelriLor.Core.Storage
{
	public struct ValueArrayArgs : IArgumentWriter
	{
		public Value[] Values;

		public ValueArrayArgs(Value[] values)
		{
			Values = values;
		}

		public void WriteArgumentsToJournal(Action<Value> writer)
		{
			for(int i = 0; i < Values.Length; i++)
			{
				writer(Values[i]);
			}
		}
	}
}
