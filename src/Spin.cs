using UnityEngine;

/// <summary>
/// Sways the object back and forth around the Z axis.
/// </summary>
public class Spin : MonoBehaviour
{
    private float m_time = 0.0f;

    // Update is called once per frame
    public void Update()
    {
        m_time += Time.deltaTime;
        // The angle is a sine wave scaled by 26, so it swings between -26 and +26 degrees. The
        // period is 2π/1.2, about 5.2 s.
        float zRot = Mathf.Sin(m_time * 1.2f) * 26.0f;
        transform.rotation = Quaternion.Euler(0.0f, 0.0f, zRot);
    }
}
