/*
 * Tutorial step base; Finished tidies up, then raises OnComplete.
 */
using System;

public abstract class TutorialAction
{
	public event Action OnComplete = () => { };

	public abstract void Perform();

	public abstract void TidyUp();

	protected void Finished()
	{
		TidyUp();
		OnComplete();
	}
}
