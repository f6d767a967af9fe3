using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services.PollServiceModel
{
	/// <summary>
	/// Quesiton and result object - the question class will deal with questions
	/// in the poll, but not the actual poll result necessarily.
	/// </summary>
	public class QuestionAndResult : Question
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public QuestionAndResult()
		{
		}

		/// <summary>
		/// Gets the results.
		/// </summary>
		public List<int> Results { get; private set; }

		/// <summary>
		/// Create from a data tree from a network call.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		/// <returns>QuestionAndResult instance.</returns>
		public static QuestionAndResult CreateFromDataTree(Dictionary<string, object> dataTree)
		{
			try
			{
				QuestionAndResult o = new QuestionAndResult();
				o.Initialise(dataTree);			
				return o;
				
			}catch (Exception e)
			{
				Log.Debug(e.ToString());
				Log.Debug(JSON.Serialise(dataTree, false, false));
				return null;
			}
		}

		public override string ToString()
		{
			string results = string.Empty;
			// Throws if Results was never set; the ToString of the base class relies on Responses
			// in the same way.
			foreach (int result in Results)
			{
				results += result + ", ";
			}
			results = results.TrimEnd(new char[] { ',', ' ' });
			return string.Format("[QuestionAndResult: Language={0}, Name={1}, Responses=[{2}], Results=[{3}]]", Language, Name, ResonsesString(), results);
		}

		/// <summary>
		/// Initialise from the given data tree.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		protected override void Initialise(IDictionary<string, object> dataTree)
		{
			// The base part must succeed first; it already rejects a null tree.
			base.Initialise(dataTree);

			var tempResults = new List<int>();
			// A missing "results" key throws; a value that is not a List<object> makes the loop
			// throw on null. Both end in a null return from the factory.
			foreach (object r in dataTree["results"] as List<object>)
			{
				// Each entry is converted, so numeric types such as long or double become int.
				tempResults.Add(Convert.ToInt32(r));
			}
			Results = tempResults;
		}
	}
}
