/*
 * In debug builds, this keeps the first exception logged and paints it with its stack trace over
 * the whole screen using immediate-mode GUI. In other builds the persistent singleton object
 * deactivates itself.
 */
using UnityEngine;


public class DebugException : SingletonMonoPersistent<DebugException>
{
    private static string FirstException = null;

    protected override void Awake()
    {
        base.Awake();

        if (Debug.isDebugBuild)
            Application.logMessageReceived += HandleException;
        else
            gameObject.SetActive(false);
    }

    public void HandleException(string condition, string stackTrace, LogType type)
    {
        if (type != LogType.Exception)
            return;

        // Only the first exception is kept. The field is static, so later exceptions are never
        // shown, even from other scenes.
        if (FirstException == null)
            FirstException = condition + "\n" + stackTrace;

    }

    protected void OnGUI()
    {

        if (FirstException != null)
        {
            GUI.skin.box.alignment = TextAnchor.UpperLeft;
            // The font scales with screen height; for example, 1080 pixels tall gives size 18.
            GUI.skin.box.fontSize = Screen.height / 60;
            GUI.backgroundColor = Color.black;
            GUI.contentColor = Color.white;
            GUI.Box(new Rect(0f, 0f, Screen.width, Screen.height), FirstException);
        }
    }
}
