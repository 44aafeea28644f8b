namespace GameCore
{
    /// <summary>
    /// Found by its type name; Main receives the Main component's parameter string.
    /// </summary>
    public class EntryClass
    {
        public static void Main(string arg)
        {
        }
    }
}
