using UnityEngine;

/// <summary>
/// Every call goes through the board built on first use: the Java clipboard class on Android, the
/// system copy buffer elsewhere.
/// </summary>
public class UniClipboard
{
    static IBoard _board;
    static IBoard board
    {
        get
        {
            if (_board == null)
                _board = Application.platform == RuntimePlatform.Android ? (IBoard)new AndroidBoard() : new StandardBoard();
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
