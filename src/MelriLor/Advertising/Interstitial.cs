/*
 * Holds the state of an interstitial ad. Every assignment to State runs OnStateChanged, which
 * raises Finished when the new state is Finished. Show returns false until a subclass overrides
 * it.
 */
using UnityEngine;
using System;

namespace MelriLor.Advertising
{
	public class Interstitial {
		public enum AdState
		{
			Invalid,
			Loading,
			Ready,
			Showing,
			Shown,
			Finished
		}

		public string PlacementId
		{
			get;
			protected set;
		}

		public string Provider {
			get;
			protected set;
		}

		public string Error {
			get;
			protected set;
		}

		public bool Clicked {
			get;
			protected set;
		}

		public bool TestAd {
			get;
			protected set;
		}

		private AdState m_state;
		public AdState State
		{
			get { return m_state; }
			// Runs on every assignment, even to the same value, so setting Finished twice raises
			// Finished twice.
			set { m_state = value; OnStateChanged(); }
		}

		public event Action<Interstitial> Finished;

		public Interstitial()
		{
			// Goes through the setter, but Invalid raises no event.
			State = AdState.Invalid;
		}

        public virtual bool Show()
        {
            return false;
        }

		public virtual void OnClicked() 
		{
			Clicked = true;
		}

		public virtual void Destroy()
		{
		}

        private void OnStateChanged()
        {
            switch(State)
            {
                case AdState.Finished:
                {
                    if(Finished != null)
                    {
                        Finished(this);
                    }
                    break;
                }
            }


        }
	}
}
