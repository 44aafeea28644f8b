using UnityEngine;

/// <summary>
/// Every call goes through the Android board built on first use, so the Java clipboard class must
/// be present at runtime.
/// </summary>
public class UniClipboard
{
    static IBoard _board;
    static IBoard board
    {
        get
        {
            if (_board == null)
                _board = new AndroidBoard();
            return _board;
        }
    }
    public static void SetText(string str)
    {
        board.SetText(str);
    }
    public static string GetText()
    {
        return board.GetText();
    }

}

interface IBoard
{
    void SetText(string str);
    string GetText();
}

class StandardBoard : IBoard
{
    public void SetText(string str)
    {
        GUIUtility.systemCopyBuffer = str;
    }
    public string GetText()
    {
        return GUIUtility.systemCopyBuffer;
    }
}

// UniClipboardのAndroid実装クラス
class AndroidBoard : IBoard
{
    /// <summary>
    /// The Java class is looked up when the board is first created, on the first SetText or
    /// GetText.
    /// </summary>
    AndroidJavaClass cb = new AndroidJavaClass("jp.ne.donuts.uniclipboard.Clipboard");
    public void SetText(string str)
    {
        Debug.Log("Set Text At AndroidBoard: " + str);
        cb.CallStatic("setText", str);
    }
    public string GetText()
    {
        return cb.CallStatic<string>("getText");
    }
}
