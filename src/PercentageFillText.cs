/*
 * UI Text that shows a float with a percent sign appended, so 50 becomes "50%".
 */
using UnityEngine.UI;

public class PercentageFillText : Text
{
    public void SetValue(float val)
    {
        this.text = val + "%";
    }
}
