/*
 * Orders three faction canvases on the "UI" sorting layer using the values 101, 102 and 103. The
 * canvas with the highest value draws on top. Each transition method assigns one arrangement of
 * those three values. The list must hold at least three canvases, or Awake and every transition
 * method will throw.
 */
using System.Collections.Generic;
using UnityEngine;

public class FactionSelectCanvasController : MonoBehaviour
{
    [SerializeField] private List<Canvas> sortObject = new List<Canvas>();

    public void Awake()
    {
        sortObject[0].sortingLayerName = "UI";
        sortObject[1].sortingLayerName = "UI";
        sortObject[2].sortingLayerName = "UI";

        // This is the starting arrangement: canvas 0 on top, then canvas 1, then canvas 2.
        // CraneToTiger assigns this same arrangement.
        sortObject[0].sortingOrder = 103;
        sortObject[1].sortingOrder = 102;
        sortObject[2].sortingOrder = 101;
    }

    public void MonkeyToTiger()
    {
        // Worked example: canvas 0 stays on top at 103, canvas 2 rises to 102 and canvas 1 drops
        // to the bottom at 101.
        sortObject[0].sortingOrder = 103;
        sortObject[1].sortingOrder = 101;
        sortObject[2].sortingOrder = 102;
    }

    public void TigerToMonkey()
    {
        sortObject[0].sortingOrder = 102;
        sortObject[1].sortingOrder = 101;
        sortObject[2].sortingOrder = 103;
    }

    public void TigerToCrane()
    {
        sortObject[0].sortingOrder = 102;
        sortObject[1].sortingOrder = 103;
        sortObject[2].sortingOrder = 101;
    }

    public void CraneToTiger()
    {
        sortObject[0].sortingOrder = 103;
        sortObject[1].sortingOrder = 102;
        sortObject[2].sortingOrder = 101;
    }

    public void MonkeyToCrane()
    {
        sortObject[0].sortingOrder = 101;
        sortObject[1].sortingOrder = 103;
        sortObject[2].sortingOrder = 102;
    }

    public void CraneToMonkey()
    {
        sortObject[0].sortingOrder = 101;
        sortObject[1].sortingOrder = 102;
        sortObject[2].sortingOrder = 103;
    }

}
