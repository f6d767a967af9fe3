/*
 * Base for components that fill a layout child with the data for an element index.
 */
using UnityEngine;

public abstract class ScrollRectContentPopulator : MonoBehaviour
{
    public abstract void PopulateChild(GameObject child, int index);
}
