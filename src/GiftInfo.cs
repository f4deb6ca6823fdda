/*
 * Each time it is enabled, it picks a multiplier from 3 to 10 and shows it as "X" followed by the
 * number.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GiftInfo : MonoBehaviour
{
    Text text;
    internal int gift;
    private void Awake()
    {
        text = GetComponent<Text>();
    }
    private void OnEnable()
    {
        gift = UnityEngine.Random.Range(3, 11);//金币放大
        text.text = "X" + gift;
    }
}
