namespace std
{
    /// <summary>
    /// Two values kept together; both can be replaced in place.
    /// </summary>
    public class pair<T1, T2>
    {
        public T1 first;
        public T2 second;

        public pair(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }
    }
}
