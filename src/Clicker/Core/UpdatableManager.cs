/*
 * Advances each registered IUpdatable: every frame Time.deltaTime is passed to UpdateTime, but
 * only after StartUpdating and while the application has focus. AddTime pushes an extra span of
 * time through the same list without that gating.
 */
using UnityEngine;

namespace Clicker.Core
{
	public class UpdatableManager : ObservableManager<UpdatableManager, IUpdatable>
	{
		private double m_constantDelta = -1;
		public double ConstantDelta {
			get {
				return m_constantDelta;
			}
			set {
				m_constantDelta = value;
			}
		}

		private double m_nextDelta = -1;
		public double NextDelta {
			get
			{
				return m_nextDelta;
			}
			set
			{
				m_nextDelta = value;
			}
		}
		
		private bool m_isUpdating = false;
		private bool m_applicationActive = true;

		public void StartUpdating ()
		{
			m_isUpdating = true;
		}
		
		private void OnApplicationFocus(bool focus)
		{
			// Losing focus pauses the frame loop until focus returns.
			m_applicationActive = focus;
		}
		
		private void Update()
		{
			if (!m_isUpdating || !m_applicationActive)
			{
				return;
			}
			
			double deltaTime = Time.deltaTime;
			
			for (int i = 0; i < m_observables.Count; i++)
			{
				m_observables[i].UpdateTime(deltaTime);
			}
		}

		public void AddTime(double deltaTime)
		{
			// Zero or negative spans are dropped, so observables only ever receive forward time.
			if (deltaTime <= 0)
			{
				return;
			}
			
			for (int i = 0; i < m_observables.Count; i++)
			{
				m_observables[i].AddTime(deltaTime);
			}
		}
    }
}
