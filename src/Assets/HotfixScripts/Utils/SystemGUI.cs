/*
 * Debug overlay drawn with OnGUI that shows FPS and the app version in the top-left corner. F3
 * toggles it, and the choice is stored in PlayerPrefs under "sys_gui". The visibility state is
 * static, so every instance shares it and one key press toggles them all.
 */
using UnityEngine;

public class SystemGUI : MonoBehaviour
{

	private GUIStyle style;

	private int w;

	private int h;

	private int rowHeight;

	private int startHeight = 25;

	private int startWidth = 25;

	private static int _lastToggleFrame = -1;
	/// <summary>
	/// 0 means not yet read from PlayerPrefs, 1 means visible and 2 means hidden.
	/// </summary>
	private static int _showState;

	private float timer;

	private float _timer;

	internal float fps;

	private void Start()
	{
		style = new GUIStyle();
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = 22;
		style.normal.textColor = Color.green;
		w = Screen.width;
		h = Screen.height;
		// Row height is 2% of screen height plus 5. For example, a 1080-pixel screen gives 21 + 5
		// = 26 pixels per row.
		rowHeight = h * 2 / 100 + 5;
	}

	private static bool DebugGuiVisible()
	{
		if (_showState == 0) {
			try {
				// A stored value of 1 means visible. Anything else, or a read failure, means
				// hidden.
				_showState = (PlayerPrefs.GetInt("sys_gui", 0) == 1) ? 1 : 2;
			} catch {
				_showState = 2;
			}
		}
		return _showState == 1;
	}

	private void OnGUI()
	{
		// OnGUI runs several times per frame, and GetKeyDown stays true for the whole frame. The
		// frame check stops one press from toggling more than once.
		if (Time.frameCount != _lastToggleFrame && Input.GetKeyDown(
			KeyCode.F3
		)) {
			_lastToggleFrame = Time.frameCount;
			// DebugGuiVisible loads the stored state first if needed, so the toggle flips the real
			// current value.
			_showState = DebugGuiVisible() ? 2 : 1;
			try { PlayerPrefs.SetInt("sys_gui", _showState == 1 ? 1 : 0); PlayerPrefs.Save(); } catch {}
		}
		if (!DebugGuiVisible()) return;
		ShowFps(0);
		ShowVersion(1);
	}

	private void ShowGameTime(int v)
	{
		Rect rect = GetRect(v);
		string text = "GT：" + Time.time;
		GUI.Label(rect, text, style);
	}

	private void Update()
	{
		timer += Time.time;
	}

	private void ShowRealTime(int v)
	{
		Rect rect = GetRect(v);
		string text = "RT：" + Time.realtimeSinceStartup;
		GUI.Label(rect, text, style);
	}

	private void ShowLegend(int rowIndex)
	{
		Rect rect = GetRect(rowIndex);
		string text = "传说关注度：" + SaveManager.GetSavePlayer().legendAttention.ToString("0%");
		GUI.Label(rect, text, style);
	}

	private void ShowVersion(int rowIndex)
	{
		Rect rect = GetRect(rowIndex);
		string text = "v" + Application.version;
		GUI.Label(rect, text, style);
	}

	private void ShowFps(int rowIndex)
	{
		// FPS is refreshed about once per second from the latest frame's delta only, not averaged.
		// For example, a 0.02 s frame shows as 50 FPS.
		_timer += Time.unscaledDeltaTime;
		if (_timer >= 1f)
		{
			_timer = 0f;
			fps = 1f / Time.unscaledDeltaTime;
		}
		Rect rect = GetRect(rowIndex);
		string text = $"{fps:0.} FPS ";
		GUI.Label(rect, text, style);
	}

	private Rect GetRect(int rowIndex)
	{
		// Each rectangle spans the full screen width from a 25-pixel margin, and rows stack
		// downward from y = 25.
		return new Rect(startWidth, startHeight + rowIndex * rowHeight, w, rowHeight);
	}
}
