using UnityEngine;
using System.Collections.Generic;

/// This class draws lines in 3D space
public class Lines : MonoBehaviour
{
	/// <summary>
	/// Line segments per material, rebuilt each frame. Each pair of points is one segment.
	/// </summary>
	private Dictionary<Material, List<Vector3>> lineInfo = new Dictionary<Material, List<Vector3>>();

    void Update()
    {
        // Cleared in Update, so lines must be re-added every frame to stay visible.
        lineInfo.Clear();
    }
	
	public void DrawLine(Material mat, Vector3 from, Vector3 to)
	{
        if (!enabled)
            return;

		// Only add the line if it it not already there
		if (!lineInfo.ContainsKey(mat))
		{
			lineInfo.Add(mat, new List<Vector3>());
		}
			
        // Save the points
		lineInfo[mat].Add(from);
		lineInfo[mat].Add(to);
	}
	
	
	/// <summary>
	/// OnPostRender only fires for a component on a camera's object.
	/// </summary>
	void OnPostRender()
	{
		GL.PushMatrix();
		GL.Color(Color.white);
		
		foreach(Material m in lineInfo.Keys)
		{
        // Draw the lines
			m.SetPass(0);
		    GL.Begin(GL.LINES);
			
			foreach(Vector3 v in lineInfo[m])
			{
				GL.Vertex(v);
			}

            GL.End();
		}
		
		GL.PopMatrix();
	}
}
