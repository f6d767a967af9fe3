/*
 * Holds the state of a video ad and whether the viewer earned a reward. Skipped sets AwardUser.
 * Moving State back to Invalid, Loading, Ready or Showing clears it, and reaching Finished raises
 * the Finished event.
 */
using UnityEngine;
using System;

namespace MelriLor.Advertising
{
	public class Video {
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
			set;
		}

		public string Provider {
			get;
			protected set;
		}

		public string Error {
			get;
			protected set;
		}
		public bool TestAd {
			get;
			protected set;
		}

		public bool AwardUser {
			get;
			protected set;
		}

		private AdState m_state;
		public AdState State
		{
			get { return m_state; }
			set { m_state = value; OnStateChanged(); }
		}

		public event Action<Video> Finished;

		public Video()
		{
			State = AdState.Invalid;
		}

        public virtual bool Show()
        {
            return false;
        }

		/// <summary>
		/// Calling Skipped(false) before State becomes Finished lets Finished handlers see
		/// AwardUser as true; Shown and Finished keep the value.
		/// </summary>
		public virtual void Skipped(bool didSkip)
		{
			AwardUser = !didSkip;
		}

        
		public virtual void Destroy()
		{
			// Invalid clears AwardUser and raises no Finished event.
			State = AdState.Invalid;
		}

        private void OnStateChanged()
        {
            switch(State)
            {
				case AdState.Invalid:
				case AdState.Loading:
				case AdState.Ready:
				case AdState.Showing:
				{
					AwardUser = false;
					break;
				}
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
