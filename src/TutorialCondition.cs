/// <summary>
/// Base for tutorial conditions; each subclass answers IsConditionMet when polled.
/// </summary>
public abstract class TutorialCondition
{
    public abstract bool IsConditionMet();
}
