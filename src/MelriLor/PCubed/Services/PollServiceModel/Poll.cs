using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services.PollServiceModel
{
	/// <summary>
	/// Represents the poll we are interested in.
	/// </summary>
	public class Poll
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Poll()
		{
		}


		/// <summary>
		/// Gets the ID.
		/// </summary>
		public int Id { get; private set; }


		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name { get; private set; }


		/// <summary>
		/// Gets the questions.
		/// </summary>
		public List<Question> Questions { get; private set; }


		/// <summary>
		/// Gets the completion date.  Will be null if uncompleted.
		/// </summary>
		public DateTime? CompletionDate { get; private set; }


		/// <summary>
		/// Create from a data tree from a network call.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		/// <returns>Poll instance.</returns>
		public static Poll CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			// Parse failures are logged and return null instead of propagating.
			try
			{
				Poll poll = new Poll();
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
			string questions = string.Empty;
			foreach (Question q in Questions)
			{
				questions += q + ", ";
			}
			questions = questions.TrimEnd(new char[]{',', ' '});

			return string.Format("[Poll: Id={0}, Name={1}, Questions={2}, CompletionDate={3}]", Id, Name, questions, CompletionDate);
		}

		/// <summary>
		/// Initialise from the given data tree.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		protected void Initialise(IDictionary<string, object> dataTree)
		{
			if (dataTree == null)
			{
				throw new Exception("Data not given.");
			}

			Id = Convert.ToInt32(dataTree["id"]);
			Name = Convert.ToString(dataTree["name"]);
			
			var questions = new List<Question>();
			// Questions come from the "data" key. A single bad question rejects the whole poll
			// rather than being skipped.
			foreach (object q in dataTree["data"] as List<object>)
			{
				Question question = Question.CreateFromDataTree(q as Dictionary<string, object>);
				if (question == null)
				{
					throw new Exception("Question initiation failed.");
				}
				questions.Add(question);
			}
			Questions = questions;
			
			// The key must exist even when there is no completion; only a null value leaves
			// CompletionDate null.
			if (dataTree["completion_date"] != null)
			{
				CompletionDate = Convert.ToDateTime(dataTree["completion_date"]);
			}
		}
	}
}
