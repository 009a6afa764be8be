/*
 * A UI mesh effect that recolors each vertex of a Graphic, blending from bottomColor to topColor
 * by the vertex's height within the mesh's vertical range, so text shades from bottom to top.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

[AddComponentMenu("UI/Effects/GradientText")]
public class GradientText : BaseMeshEffect
{
    [SerializeField] private Color32 topColor = Color.white;
    [SerializeField] private Color32 bottomColor = Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || vh.currentVertCount == 0)
        {
            return;
        }

        List<UIVertex> vertexList = new List<UIVertex>();
        vh.GetUIVertexStream(vertexList);

        // y1 and y2 start at the first vertex and end as the lowest and highest y in the
        // triangle-stream copy.
        float y1 = vertexList[0].position.y;
        float y2 = vertexList[0].position.y;

        for (int i = 1; i < vertexList.Count; i++)
        {
            if (vertexList[i].position.y > y2)
                y2 = vertexList[i].position.y;
            else if (vertexList[i].position.y < y1)
                y1 = vertexList[i].position.y;
        }

        float height = y2 - y1;
        UIVertex uiVertex = new UIVertex();
        // Colors are written back through the indexed vertices, not the stream copy used for the
        // bounds.
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref uiVertex, i);
            // t = (y - y1) / height. For example, with y1 = 0 and y2 = 20, a vertex at 5 gives
            // 0.25, a quarter of the way from bottomColor to topColor.
            uiVertex.color = Color32.Lerp(bottomColor, topColor, (uiVertex.position.y - y1) / height);
            vh.SetUIVertex(uiVertex, i);
        }
    }
}
