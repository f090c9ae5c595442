namespace keymanagerV2win
{
    /// <summary>
    /// A value for a button's content to bind to.
    /// </summary>
    public class Label<T>
    {
        public Label(T content)
        {
            Content = content;
        }

        public T Content { get; set; }
    }
}
