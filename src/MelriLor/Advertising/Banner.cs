/*
 * Holds the shared state of a banner ad, with Show, Hide, Refresh and Destroy left empty for
 * subclasses to override. Height raises HeightChanged only when its value actually changes.
 */
using UnityEngine;
using System;

namespace MelriLor.Advertising
{
	public class Banner {
		public Banner(AdPosition position, bool testAds)
		{
            TestAd = testAds;
            // Height already starts at 0, so this assignment raises no event.
            Height = 0;
            Position = position;
			State = AdState.Invalid;
		}

        private float m_height = 0.0f;
        public float Height
        {
            get { return m_height; }
            set { if(m_height != value)
                {
                    m_height = value;
                    if(HeightChanged != null)
                    {
                        HeightChanged(this);
                    }
                }
            }
        }

		public event Action<Banner> HeightChanged;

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
		/// <summary>
		/// Unlike the other properties, State has a public setter, and setting it triggers nothing.
		/// </summary>
		public AdState State
		{
			get; 
			set;
		}
		public AdPosition Position
		{
			get;
			protected set;
		}
	
		public enum AdPosition
		{
			TopLeft,
			TopCenter,
			TopRight,
			BottomLeft,
			BottomCenter,
			BottomRight
		}

		public enum AdSize
		{
			Size_320x50,
			Size_300x250,
			Size_728x90,
			Size_160x600
		}

		public enum AdState
		{
			Invalid,
			Loading,
			Ready,
			Showing,
			Hidden
		}

		public virtual void Show()
		{
		}

		public virtual void Hide()
		{
		}

		public virtual void Refresh()
		{
		}

		/// <summary>
		/// Only records the click; nothing in this class resets Clicked.
		/// </summary>
		public virtual void OnClicked() 
		{
			Clicked = true;
		}

		public virtual void Destroy()
		{
		}
	}
}
