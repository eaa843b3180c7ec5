/*
 * Scales each child's x position by the screen's width-to-height ratio and keeps y and z, so
 * anchored children spread out on wider screens. Start records every child's starting position and
 * applies the scale once. Update reapplies it from those stored positions, and only while
 * m_AutoUpdateResolution is set.
 */
using UnityEngine;

public class CameraAnchors : MonoBehaviour {
	
	public bool m_AutoUpdateResolution;
	
	Vector3[]	m_InitialPositions;
	

	// Use this for initialization
	void Start () {
		
		// One entry per child transform.
		m_InitialPositions = new Vector3[transform.childCount];
		
		
		// For example, a 1920x1080 screen gives a ratio of about 1.778 and a modifier of 1.0, so a
		// child starting at x = 2 ends at about x = 3.56.
		m_ScreenRatio = (float)Screen.width / (float)Screen.height;
		m_ScreenModifier = m_ScreenRatio * 9f / 16f;
		int i = 0;
		foreach( Transform t in transform )
		{
			m_InitialPositions[i] = t.transform.position;
			t.transform.position =  new Vector3(m_InitialPositions[i].x * m_ScreenRatio, 
												m_InitialPositions[i].y,
												m_InitialPositions[i].z);
			
			
			i++;
		}
	

	}
	
	
	// Update is called once per frame
	void Update () {
		
		if( m_AutoUpdateResolution )
		{
			m_ScreenRatio = (float)Screen.width / (float)Screen.height;
			m_ScreenModifier = m_ScreenRatio * 9f / 16f;
			int i = 0;
			foreach( Transform t in transform )
			{
				// The scale is taken from the positions stored in Start, not the current ones, so
				// it does not compound frame after frame.
				t.transform.position =  new Vector3(m_InitialPositions[i].x * m_ScreenRatio, 
													m_InitialPositions[i].y,
													m_InitialPositions[i].z);
				i++;
			}
			
		}
	}

	public float m_ScreenRatio;
	public float m_ScreenModifier;
}
