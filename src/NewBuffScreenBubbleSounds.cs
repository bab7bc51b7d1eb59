/*
 * Plays the bubble-in and bubble-out GUI sounds, each looked up by the name string of an ESFXs
 * member.
 */
using UnityEngine;
using BelmeZa;

public class NewBuffScreenBubbleSounds : UnityBehaviour  {
    public void PlayBubbleIn()
    {
        AudioController.Play(ESFXs.SFX_GUI_Feedback_BubbleIn.ToString());
    }

    public void PlayBubbleOut()
    {
        AudioController.Play(ESFXs.SFX_GUI_Feedback_BubbleOut.ToString());
    }
}
