/*
 * Shows tap-damage images in turn, each for m_visibleSeconds. PlayNext stops any running display,
 * hides the image being shown and picks the index after previousIndex, wrapping to 0 past the last
 * image. It then starts a coroutine that shows that image and afterwards clears m_displaying.
 * Callers pass the returned index back in on their next call.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public sealed class TapDamageAnimator : MonoBehaviour 
{
	[SerializeField] private Image[] m_images;
	[SerializeField] private Animation[] m_animations;

	[SerializeField] private float m_visibleSeconds = 0.500f;

	private int m_displaying = -1;

	public bool Visible
	{
		get { return m_displaying != -1; }
	}

	public int PlayNext (int previousIndex)
	{
		StopAllCoroutines();

		int result = previousIndex + 1;
		if (result >= m_images.Length)
			result = 0;

		if (m_displaying != -1)
			m_images[m_displaying].enabled = false;

		m_displaying = result;
		var image = m_images[result];
		StartCoroutine(PlayAnimationCoroutine(image));

		return result;
	}

	private IEnumerator PlayAnimationCoroutine (Animation anim)
	{
		anim.Play();

		while (anim.isPlaying)
			yield return 0;

		m_displaying = -1;
	}

	private IEnumerator PlayAnimationCoroutine (Image image)
	{
		image.enabled = true;

		yield return new WaitForSeconds(m_visibleSeconds);

		image.enabled = false;

		m_displaying = -1;
	}
}
