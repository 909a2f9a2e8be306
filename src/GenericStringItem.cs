namespace WindowsUI
{
    /// <summary>
    /// A list entry that holds one string, shown through DisplayMemberPath="GenericString".
    /// </summary>
    public class GenericStringItem
    {
        public string GenericString { get; set; }
    }
}
