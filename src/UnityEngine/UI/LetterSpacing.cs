/*
 * Mesh effect that spreads the characters of a UI Text apart. ModifyMesh pulls the vertex stream,
 * ModifyVertices shifts each character's quad sideways by a growing offset, and the stream is
 * written back as triangles. Setting spacing marks the vertices dirty so the mesh is rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;


namespace UnityEngine.UI
{
	[RequireComponent(typeof(Text))]
	[AddComponentMenu("UI/Effects/Letter Spacing", 14)]
	public class LetterSpacing : BaseMeshEffect
	{
		[SerializeField] private float m_spacing = 0f;
		#region Variables
		Text text;
		#endregion
		#region Unity Functions
		protected override void Awake()
		{
			text = GetComponent<Text>();
		}
		#endregion
		#region Getter and Setter
		public float spacing
		{
			get { return m_spacing; }
			set
			{
				if (m_spacing == value)
					return;
				m_spacing = value;

				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}
		#endregion
		#region Overrides
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
				return;
			
			List<UIVertex> verts = new List<UIVertex> ();
			vh.GetUIVertexStream (verts);
			ModifyVertices (verts);
			vh.Clear ();
			vh.AddUIVertexTriangleStream (verts);
		}
		#endregion
		#region Public Methods
		public void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
				return;
			
			string[] tempStrings = text.text.Split(new char[]{'\n'});
			
			Vector3 tempAddVector;
			
			// Spacing is measured in hundredths of the font size; for example, spacing 10 at font
			// size 40 gives 4 units per character.
			float tempSpacing = spacing * text.fontSize / 100.0f;
			float alignmentFactor = 0;
			int charCount = 0;
			
			switch(text.alignment)
			{
				case TextAnchor.LowerLeft:
				case TextAnchor.MiddleLeft:
				case TextAnchor.UpperLeft:
					alignmentFactor = 0;
					break;
				case TextAnchor.LowerCenter:
				case TextAnchor.MiddleCenter:
				case TextAnchor.UpperCenter:
					alignmentFactor = 0.5f;
					break;
				case TextAnchor.LowerRight:
				case TextAnchor.MiddleRight:
				case TextAnchor.UpperRight:
					alignmentFactor = 1f;
					break;
			}
			for(int k = 0; k < tempStrings.Length; k++)
			{
				string tempString = tempStrings[k];

				// Shifts the whole line back so alignment holds; for example, a centered
				// 5-character line with 4 units of spacing moves left by (5-1)*4*0.5 = 8.
				float tempModifier = (tempString.Length-1) * tempSpacing * alignmentFactor;
				for (int i = 0; i < tempString.Length; i++)
				{
					tempAddVector = Vector3.right * (tempSpacing * i - tempModifier);
					
					// There are six vertices per character because the triangle stream holds two
					// triangles for each quad.
					for(int j = 0; j < 6; j++)
					{
						int index = charCount * 6 + j;
						// Rich-text tags and clipped characters have no vertices.
						if (index >= verts.Count)
							return;
						UIVertex tempVert = verts[index];
						
						tempVert.position += tempAddVector;
						verts[index] = tempVert;
					}
					charCount++;
				}
				// Skips one character slot for the newline that separates lines.
				charCount++;
			}
		}
		#endregion
	}
}
