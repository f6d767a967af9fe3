using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services.PollServiceModel
{
	/// <summary>
	/// A single question in the poll.
	/// </summary>
	public class Question
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Question()
		{
		}


		/// <summary>
		/// Gets the language.
		/// </summary>
		public string Language { get; private set; }


		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name { get; private set; }


		/// <summary>
		/// Gets the responses.
		/// </summary>
		public List<string> Responses { get; private set; }

		/// <summary>
		/// Create from a data tree from a network call.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		/// <returns>Question instance.</returns>
		public static Question CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			// Failures are logged and turned into null, which Poll treats as fatal for the whole
			// poll.
			try
			{
				Question poll = new Question();
				poll.Initialise(dataTree);			
				return poll;
				
			}catch (Exception e)
			{
				Log.Debug(e.ToString());
				Log.Debug(JSON.Serialise(dataTree, false, false));
				return null;
			}
		}

		public override string ToString()
		{
			return string.Format("[Question: Language={0}, Name={1}, Responses=[{2}]]", Language, Name, ResonsesString());
		}

		/// <summary>
		/// Initialise from the given data tree.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		protected virtual void Initialise(IDictionary<string, object> dataTree)
		{
			if (dataTree == null)
			{
				throw new Exception("Data not given.");
			}

			Language = Convert.ToString(dataTree["language"]);
			Name = Convert.ToString(dataTree["name"]);
			
			var tempResponses = new List<string>();
			// "responses" must be a List<object>, or the loop throws on null.
			foreach (object r in dataTree["responses"] as List<object>)
			{
				tempResponses.Add(Convert.ToString(r));
			}
			Responses = tempResponses;
		}

		/// <summary>
		/// Helper method for formatting the responses as a comma separated list.
		/// </summary>
		/// <returns>A readable string instance.</returns>
		protected virtual string ResonsesString()
		{
			string responses = string.Empty;
			foreach (string r in Responses)
			{
				responses += r + ", ";
			}
			// Trims the final ", ". A response that itself ends in a comma or space is trimmed
			// too.
			return responses.TrimEnd(new char[] { ',', ' ' });
		}
	}
}
