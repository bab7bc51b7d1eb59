/*
 * Draws a solid cube with edge length m_Scale and colour m_Color at the object's position in the
 * editor.
 */
using UnityEngine;
public class BoxGizmo: MonoBehaviour {
	public float m_Scale = 1;
	public Color m_Color = Color.white;
	void OnDrawGizmos() {
		Gizmos.color = m_Color;
		// The cube is axis-aligned and ignores the object's rotation and scale.
		Gizmos.DrawCube(transform.position, Vector3.one * m_Scale);
	}
}
