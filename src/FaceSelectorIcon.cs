/*
 * While selected, the icon pulses its scale transform. A DOTween sequence scales to 1.2 and back,
 * each half taking 0.5 s, and Update starts a new one whenever the last has stopped, so the pulse
 * loops. Deselect ends the looping and eases back to scale one.
 */
using DG.Tweening;
using UnityEngine;

public abstract class FaceSelectorIcon : MonoBehaviour
{
	private bool m_LoopTween;

	private Sequence m_ScaleUpTween;

	public Transform m_ScaleTransform;

	private float m_ScaleAnimationTime = 1f;

	private float m_ScaleSize = 1.2f;

	public virtual bool CanSelect(PlayerProgression aPlanetAndFace)
	{
		return false;
	}

	private void Update()
	{
		TryPlayScaleTween();
	}

	public virtual void Select()
	{
		m_LoopTween = true;
		KillTween();
		TryPlayScaleTween();
	}

	private void TryPlayScaleTween()
	{
		// When a pulse ends, its callback nulls the field, so the next Update counts the icon as
		// idle and starts another pulse.
		bool isIdle = m_ScaleUpTween == null || !m_ScaleUpTween.IsPlaying();
		if (isIdle && m_LoopTween)
		{
			KillTween();
			m_ScaleUpTween = DOTween.Sequence();
			m_ScaleUpTween.Append(m_ScaleTransform.DOScale(Vector3.one * m_ScaleSize, m_ScaleAnimationTime / 2f));
			m_ScaleUpTween.Append(m_ScaleTransform.DOScale(Vector3.one, m_ScaleAnimationTime / 2f));
			m_ScaleUpTween.AppendCallback(delegate
			{
				m_ScaleUpTween = null;
			});
		}
	}

	public virtual void Deselect()
	{
		KillTween();
		m_ScaleUpTween = DOTween.Sequence();
		m_ScaleUpTween.Append(m_ScaleTransform.DOScale(Vector3.one, m_ScaleAnimationTime / 2f));
		m_ScaleUpTween.AppendCallback(delegate
		{
			m_ScaleUpTween = null;
		});
		m_LoopTween = false;
	}

	private void OnDestroy()
	{
		KillTween();
	}

	private void KillTween()
	{
		if (m_ScaleUpTween != null)
		{
			m_ScaleUpTween.Kill();
		}
		m_ScaleUpTween = null;
	}
}
