/*
 * Click handler that resolves which TextMeshPro link was clicked, expects the link ID in the form
 * "key=number", and passes the parsed number with the link's visible text to the callback set by
 * Bind.
 */
using System;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// 聊天点击
/// </summary>
public class ChatItemClick : 
    UnityEngine.MonoBehaviour, IPointerClickHandler
{
    private TMP_Text _tmp;
    private Action<long, string> _callback;

    public void Bind(TMP_Text tmp, Action<long, string> callback)
    {
        _tmp = tmp;
        _callback = callback;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks are ignored until Bind has supplied both the text and the callback.
        if (_tmp == null || _callback == null) return;

        int linkIndex =
            TMP_TextUtilities.FindIntersectingLink(
                _tmp, eventData.position, eventData.pressEventCamera);

        if (linkIndex < 0) return;

        string linkId = _tmp.textInfo.linkInfo[linkIndex].GetLinkID();
        if (string.IsNullOrEmpty(linkId)) return;
        // For example "p=42" splits into ["p","42"] and gives 42; "42" or "a=b=1" split into 1 or
        // 3 parts and are dropped.
        string[] splitId = linkId.Split('=');
        if (splitId.Length != 2) return;

        // A non-numeric value after '=' is ignored without raising an error.
        if (long.TryParse(splitId[1], out long otherId))
        {
            string link = _tmp.textInfo.linkInfo[linkIndex].GetLinkText();
            _callback?.Invoke(otherId, link);
        }
    }
}
