/*
 * Forwards SendGiftOnAniEnd to the GameRandomGiftWindow instance, which awards the gift.
 */
using UnityEngine;

public class GiftRoot : MonoBehaviour
{
    public void SendGiftOnAniEnd()
    {
        GameRandomGiftWindow.Instance.SendGiftOnAniEnd();

    }
}
