/*
 * Draws a green polyline of trajectory points over the rendered camera image. Any caller can
 * submit points through the static Trajectory method, which keeps them only while the submitting
 * team has the ball or neither team does. OnPostRender then emits the points with immediate-mode
 * GL, using an alpha-blended line material built in Awake.
 */
using UnityEngine;
 
public class DrawLine : MonoBehaviour
{
    private static Vector3[] s_Trajectory;
    public static bool s_Team1HasTheBall;
    public static bool s_Team2HasTheBall;

    
    // Use this for initialization
    void Awake ()
    {
        s_LineMat = CreateLineMaterial();
    }
    private Material CreateLineMaterial ()
    {
        Material lineMaterial = null;
        lineMaterial = new Material ("Shader \"Lines/Colored Blended\" {" +
            "SubShader { Pass { " +
            "    Blend SrcAlpha OneMinusSrcAlpha " +
            "    ZWrite Off Cull Off Fog { Mode Off } " +
            "    BindChannels {" +
			"      Bind \"vertex\", vertex Bind \"color\", color }" +
			"} } }");
        lineMaterial.hideFlags = HideFlags.HideAndDontSave;
        lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        return lineMaterial;
    }
 
    public static void Trajectory(Vector3[] points, int team)
    {
        // Example: while team 1 has the ball, a call for team 2 is dropped and the previously
        // stored points stay on screen.
        if ((team == 1 && s_Team1HasTheBall) || (team == 2 && s_Team2HasTheBall) || (!s_Team1HasTheBall && !s_Team2HasTheBall))
        {
            s_Trajectory = points;
        }
    }
    static Material s_LineMat = null;

    // Will be called after all regular rendering is done
    void OnPostRender ()
    {
        if (s_Trajectory != null && s_Trajectory.Length >= 2)
        {
            s_LineMat.SetPass (0);
            GL.Begin (GL.LINES);
            GL.Color (Color.green);
            // n points give n-1 segments, and GL.LINES takes vertices in pairs, so every inner
            // point is sent twice.
            for (int i = 0; i < s_Trajectory.Length-1; i++)
            {
                GL.Vertex3 (s_Trajectory[i].x, s_Trajectory[i].y, s_Trajectory[i].z);
                GL.Vertex3 (s_Trajectory[i+1].x, s_Trajectory[i+1].y, s_Trajectory[i+1].z);
            }
            GL.End ();
        }
    }
}
