namespace WindowsUI
{
    /// <summary>
    /// A list entry that carries its value and shows it as its text.
    /// </summary>
    public class ValuedListBoxItem<T>
    {
        public ValuedListBoxItem(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public override string ToString()
        {
            return Value == null ? "" : Value.ToString();
        }
    }
}
